namespace Telritor.Data
{
    /// <summary>
    /// What a caller asks of JsonWebRequestRpcRepository: the method, its parameters and the
    /// server to post them to.
    /// </summary>
    public class JsonRpcRequest
    {
        public string ApiMethod { get; set; }
        public object Params { get; set; }
        public string Url { get; set; }
    }
}
