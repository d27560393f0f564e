namespace Telritor.Data
{
    /// <summary>
    /// The "result" and "error" members of a JSON-RPC reply; Error is null on success.
    /// </summary>
    public class JsonRpcResponse<T>
    {
        public T Response { get; set; }
        public JsonRpcError Error { get; set; }
    }
}
