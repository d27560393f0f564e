// Stand-in for Nancy.Hosting.Self (not served by NuGet here): listens with HttpListener on the
// addresses it is given, finds the NancyModule classes in the loaded assemblies, as Nancy's
// bootstrapper does, routes GET requests by path to them and writes the answer as text; any other
// request gets 404. Only the members the installer calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        /// <summary>
        /// Nancy adds a missing URL reservation through netsh when this is set; the stand-in does
        /// not, as InstallerHelper.AddSslcertUrlaclBinding makes the reservations.
        /// </summary>
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        /// <summary>
        /// True widens a localhost address to every host name ("+").
        /// </summary>
        public bool RewriteLocalhost { get; set; } = true;

        public UrlReservations UrlReservations { get; set; } = new UrlReservations();
    }

    public class NancyHost : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private List<Type> mModuleTypes;

        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            foreach (Uri baseUri in baseUris)
            {
                string host = configuration.RewriteLocalhost && baseUri.IsLoopback && baseUri.Host == "localhost" ? "+" : baseUri.Host;
                mListener.Prefixes.Add(baseUri.Scheme + "://" + host + ":" + baseUri.Port + baseUri.AbsolutePath.TrimEnd('/') + "/");
            }
        }

        /// <summary>
        /// Throws, as Nancy does, when the address cannot be listened on.
        /// </summary>
        public void Start()
        {
            mModuleTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(type => type != null).ToArray(); } })
                .Where(IsModule)
                .ToList();
            mListener.Start();
            mListener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            if (mListener.IsListening)
            {
                mListener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            mListener.Close();
        }

        private static bool IsModule(Type type)
        {
            try
            {
                return typeof(NancyModule).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                // A type whose fields need an assembly that is not there, such as WPF under Mono.
                return false;
            }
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
                // Stop or Dispose ends the pending wait.
                return;
            }
            using (HttpListenerResponse response = context.Response)
            {
                try
                {
                    if (context.Request.HttpMethod == "GET")
                    {
                        foreach (Type moduleType in mModuleTypes)
                        {
                            NancyModule module = (NancyModule)Activator.CreateInstance(moduleType);
                            Func<dynamic, dynamic> route = module.Get.Find(context.Request.Url.AbsolutePath);
                            if (route != null)
                            {
                                module.Request = new Request(context.Request.QueryString);
                                object answer = route(new DynamicDictionary(new System.Collections.Specialized.NameValueCollection()));
                                byte[] body = Encoding.UTF8.GetBytes(answer == null ? string.Empty : answer.ToString());
                                response.ContentType = "text/plain; charset=utf-8";
                                response.ContentLength64 = body.Length;
                                response.OutputStream.Write(body, 0, body.Length);
                                return;
                            }
                        }
                    }
                    response.StatusCode = 404;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("NancyHost stand-in : " + ex);
                    response.StatusCode = 500;
                }
            }
        }
    }
}
