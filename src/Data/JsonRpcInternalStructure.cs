namespace Telritor.Data
{
    /// <summary>
    /// The request body as serialised, so the member names are the JSON-RPC 2.0 ones.
    /// </summary>
    public class JsonRpcInternalStructure
    {
        public int id { get; set; }
        public string method { get; set; }
        public object @params { get; set; }
        public string jsonrpc { get; set; }
    }
}
