/*
 * Sends one JSON-RPC 2.0 call over HTTP POST and maps the reply into JsonRpcResponse<T>. RpcCall
 * wraps the caller's method name and params in an envelope with an id, posts it as UTF-8, then
 * reads the reply's "result", "error" and "id" members. When the reply's id differs from the one
 * sent, the result is replaced by a default value and a "Request Id Mismatch" error. A missing
 * network, HTTP failures and parse errors are logged and rethrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using Telritor.Helpers;
using Telritor.Data;
using Telritor.Installer;

namespace Telritor.Installer
{
    public class JsonWebRequestRpcRepository<T>
    {
        /// <summary>
        /// Default timeout; the constructor turns it into 25000 ms, and callers may overwrite
        /// TimeoutInMilliSeconds before calling RpcCall.
        /// </summary>
        private const int mTimeoutInSeconds = 25;
        public int TimeoutInMilliSeconds { get; set; }
        public JsonWebRequestRpcRepository()
        {
            TimeoutInMilliSeconds = Convert.ToInt32(TimeSpan.FromSeconds(mTimeoutInSeconds).TotalMilliseconds);
        }
        
        public JsonRpcResponse<T> RpcCall(JsonRpcRequest requestStructure)
        {
            JsonRpcResponse<T> jsonResponse;
            // Seeded with 1, so nextId is the same value on every call; the id check below
            // compares it with the id the server echoes.
            Random rnd = new Random(1);
            int nextId = rnd.Next();

            WebResponse response = null;
            StreamReader buffer = null;
            
            try
            {
                // Fails before building a request when no network interface is up; the outer catch
                // logs and rethrows the exception.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new Exception("Network not available3");
                }
                // With Expect100Continue off, the POST sends its body at once instead of waiting
                // for a 100 Continue reply.
                ServicePointManager.Expect100Continue = false;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestStructure.Url);
                request.ServicePoint.BindIPEndPointDelegate = null;
                // Timeout covers GetRequestStream and GetResponse; reading the body afterwards is
                // governed by ReadWriteTimeout instead.
                request.Timeout = TimeoutInMilliSeconds;
                //body of message sent to server
                JsonRpcInternalStructure structure = new JsonRpcInternalStructure
                {
                    id = nextId,
                    method = requestStructure.ApiMethod,
                    @params = requestStructure.Params,
                    jsonrpc = "2.0"
                };

                String jsonBody = JsonConvert.SerializeObject(structure);

                ServicePointManager.Expect100Continue = false;
                request.Method = "Post";
                request.ContentType = "text/json";
                request.UserAgent = "Desktop App Installer";

                // Header failures are swallowed, so the request still goes out without those
                // headers.
                try
                {
                    request.Headers.Add("wbapp", "desktop");
                    request.Headers.Add("wbos", Telritor.Solution.OSVersionInfo.Name + " - " + (Telritor.Solution.OSVersionInfo.Is64BitOperatingSystem() ? "64 Bit" : "32 Bit"));
                    request.Headers.Add("wbdevice", "Installer");

                }
                catch (Exception)
                {

                }

                // Validation set on this request accepts a certificate only when the platform
                // reports no SSL policy errors.
                request.ServerCertificateValidationCallback += ValidateCertificate;
                request.KeepAlive = false;
                // HTTP/1.0 with KeepAlive off and a lease timeout of 0 make each call use its own
                // connection, closed after the response.
                request.ProtocolVersion = HttpVersion.Version10;
                request.ServicePoint.ConnectionLeaseTimeout = 0;

                //write the request body to the request stream and then close the stream
                using (var postStream = request.GetRequestStream())
                {
                    var postBytes = Encoding.UTF8.GetBytes(jsonBody);
                    postStream.Write(postBytes, 0, postBytes.Length);
                }

                //get data from the response object
                response = request.GetResponse();
                buffer = new StreamReader(response.GetResponseStream());
                string myResponse = buffer.ReadToEnd();

                JObject jsondecoded = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(myResponse);
                // Indexing assumes "result", "error" and "id" are all present; a missing member
                // gives null, ToObject then throws, and the outer catch rethrows it.
                T responseResult = jsondecoded["result"].ToObject<T>();
                JsonRpcError responseError = jsondecoded["error"].ToObject<JsonRpcError>();
                int serverResponseId = jsondecoded["id"].ToObject<int>();

                // Only when the echoed id matches are the server's result and error passed through
                // unchanged.
                if (structure.id == serverResponseId)
                {
                    jsonResponse = new JsonRpcResponse<T>
                    {
                        Response = responseResult,
                        Error = responseError
                    };
                }
                else
                {
                    jsonResponse = new JsonRpcResponse<T>
                    {
                        Response = default(T),
                        Error = new JsonRpcError
                        {
                            Code = "0000",
                            Message = "Request Id Mismatch"
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in RpcCall : " + ex, "");
                // Bare throw keeps the original stack trace; callers such as DownloadAppAPICall
                // must catch it.
                throw;
            }
            finally
            {
                //close response object and reader
                if (response != null)
                    response.Close();
                // Closing the reader also closes the response stream; both are closed here on
                // every path.
                if (buffer != null)
                    buffer.Close();
            }

            return jsonResponse;
        }

        private bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
