// Stand-in for the update server, which can't be had here. It listens with HttpListener on the
// address it is given and answers the JSON-RPC call download_app from a folder of package files
// and the folder's manifest.json, which maps a package code to its file, version and flags:
//   { "222": { "file": "wbsetup.msi", "version": "1.2.3.4",
//              "is_critical_update": false, "is_uninstallation_required": false } }
// The reply's url points back here (GET files/<name> serves the file), hash is the file's SHA-1
// as 40 lowercase hex digits and size its length. Every reply carries result, error (null on
// success) and the request's id.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Telritor.Stubs
{
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly string mPrefix;
        private readonly string mFolder;

        /// <summary>
        /// prefix: the address to listen on, such as http://127.0.0.1:8089/; folder: the package
        /// files and manifest.json.
        /// </summary>
        public UpdateServer(string prefix, string folder)
        {
            mPrefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            mFolder = folder;
            mListener.Prefixes.Add(mPrefix);
        }

        /// <summary>
        /// UpdateServer.exe http://127.0.0.1:8089/ packages-folder
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <address, e.g. http://127.0.0.1:8089/> <folder with manifest.json>");
                Environment.Exit(2);
            }
            using (UpdateServer server = new UpdateServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("Update server stand-in on " + server.mPrefix + "index.php, serving " + Path.GetFullPath(args[1]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            mListener.Start();
            mListener.BeginGetContext(OnRequest, null);
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private void OnRequest(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = mListener.EndGetContext(asyncResult);
                mListener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                // Dispose ends the pending wait.
                return;
            }

            using (HttpListenerResponse response = context.Response)
            {
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    byte[] body;
                    if (path.StartsWith("/files/"))
                    {
                        string file = Path.Combine(mFolder, Path.GetFileName(Uri.UnescapeDataString(path.Substring("/files/".Length))));
                        if (!File.Exists(file))
                        {
                            response.StatusCode = 404;
                            return;
                        }
                        body = File.ReadAllBytes(file);
                    }
                    else
                    {
                        string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        response.ContentType = "application/json";
                        body = Encoding.UTF8.GetBytes(Answer(JObject.Parse(request)).ToString());
                    }
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Update server stand-in : " + ex);
                    response.StatusCode = 500;
                }
            }
        }

        private JObject Answer(JObject request)
        {
            JToken result = JValue.CreateNull();
            JToken error = JValue.CreateNull();
            string packageCode = (string)request.SelectToken("params.package_code");
            JObject package = JObject.Parse(File.ReadAllText(Path.Combine(mFolder, "manifest.json")))[packageCode ?? string.Empty] as JObject;

            if ((string)request["method"] != "download_app")
            {
                error = Error("-32601", "Method not found : " + request["method"]);
            }
            else if (package == null)
            {
                error = Error("404", "Unknown package code : " + packageCode);
            }
            else
            {
                string fileName = (string)package["file"];
                byte[] file = File.ReadAllBytes(Path.Combine(mFolder, fileName));
                string hash;
                using (SHA1 sha1 = SHA1.Create())
                {
                    hash = BitConverter.ToString(sha1.ComputeHash(file)).Replace("-", string.Empty).ToLowerInvariant();
                }
                result = new JObject
                {
                    ["url"] = mPrefix + "files/" + Uri.EscapeDataString(fileName),
                    ["version"] = package["version"],
                    ["hash"] = hash,
                    ["size"] = file.Length,
                    ["is_critical_update"] = package["is_critical_update"] ?? false,
                    ["is_uninstallation_required"] = package["is_uninstallation_required"] ?? false
                };
            }
            return new JObject { ["result"] = result, ["error"] = error, ["id"] = request["id"] };
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message };
        }
    }
}
