namespace Telritor.Data
{
    /// <summary>
    /// The "error" member of a JSON-RPC reply. ToString gives the text the log line prints.
    /// </summary>
    public class JsonRpcError
    {
        public string Code { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return "Error " + Code + " : " + Message;
        }
    }
}
