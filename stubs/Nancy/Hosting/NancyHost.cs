// Stand-in for Nancy.Hosting.Self (not served by NuGet here): listens with HttpListener on the
// addresses it is given. Only the members the installer calls are here.
using System;
using System.Net;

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
                response.StatusCode = 404;
            }
        }
    }
}
