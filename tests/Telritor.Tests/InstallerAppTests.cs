/*
 * Exercises the installer's HTTPS calls to localhost against a one-shot TLS server built from
 * TcpListener and SslStream. The constructor installs a process-wide certificate check that
 * accepts only the test certificate, and Dispose removes it. xUnit makes a new instance for each
 * test, so every test sets and clears the check. AnswerOnce binds the listener before it returns,
 * and its task yields the HTTP request line, so each test can assert on the path and query the
 * helper sent. One test points the installer at a port through the user's data file; the other
 * checks that the helper falls back to a second service port.
 */
extern alias installer;

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using installer::Telritor.Installer;
using Xunit;

namespace Telritor.Tests
{
    /// <summary>
    /// The installer's HTTPS calls on localhost to the running app and to the service. A test
    /// server answers them with its own certificate, the one certificate the tests trust, as
    /// Windows trusts the installed one.
    /// </summary>
    public class InstallerAppTests : IDisposable
    {
        /// <summary>
        /// The same certificate serves the TLS handshake in AnswerOnce and is the only one the
        /// validation callback accepts.
        /// </summary>
        private readonly X509Certificate2 mCertificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.pfx"), "telritor");

        public InstallerAppTests()
        {
            // Matching on the hash string ignores chain errors from a self-signed certificate.
            // ServicePointManager is process-wide, so this applies to every web request made while
            // the instance lives.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == mCertificate.GetCertHashString();
        }

        public void Dispose()
        {
            // Restores default validation so later code in the same process does not inherit the
            // test's acceptance rule.
            ServicePointManager.ServerCertificateValidationCallback = null;
        }

        /// <summary>
        /// Answers one request on the listener with the body; the task gives the request line.
        /// </summary>
        private Task<string> AnswerOnce(TcpListener listener, string body)
        {
            // Start runs before Task.Run, so the socket is bound when the caller reads
            // LocalEndpoint. A client that connects before AcceptTcpClient runs waits in the
            // backlog.
            listener.Start();
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (SslStream stream = new SslStream(client.GetStream()))
                {
                    // Server side of the handshake; the client accepts it only because of the
                    // callback set in the constructor.
                    stream.AuthenticateAsServer(mCertificate);
                    StreamReader reader = new StreamReader(stream);
                    string requestLine = reader.ReadLine();
                    // Skips header lines until the blank line, or null at end of stream. The
                    // response is therefore written only after the whole request head has arrived.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Content-Length uses the character count, which equals the byte count only
                    // for ASCII bodies such as "Success".
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                    stream.Write(answer, 0, answer.Length);
                    // A line such as "GET /closeApp/ HTTP/1.1", which the tests compare whole.
                    return requestLine;
                }
            });
        }

        [Fact]
        public void CloseApp_GoesToThePortTheRunningAppWroteInItsDataFile()
        {
            // Builds the Users folder on the drive that holds CommonApplicationData, for example
            // C:\Users. A fake profile goes there with a Roaming\Telritor folder.
            string usersRoot = Path.Combine(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).Root.FullName, "Users");
            // Recorded so that cleanup removes the Users folder only when this test created it.
            bool isUsersRootNew = !Directory.Exists(usersRoot);
            string appData = Path.Combine(usersRoot, "telritor-test-user", "AppData", "Roaming", "Telritor");
            Directory.CreateDirectory(appData);
            // Port 0 lets the system choose a free port, which is read back after AnswerOnce has
            // bound the listener.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            Task<string> request = AnswerOnce(listener, "Success");
            try
            {
                string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                // Install path and port joined by "##$##". Port 50123, for example, gives
                // "c:\program files\telritor##$##50123".
                File.WriteAllText(Path.Combine(appData, "currentuser.da"), @"c:\program files\telritor##$##" + port);
                string nancyPort = string.Empty;

                // nancyPort is passed by ref and receives the port the helper used, which is
                // checked next.
                Assert.Equal("Success", InstallerHelper.SendCloseApplicationCommandToNancy(ref nancyPort));
                Assert.Equal(port, nancyPort);
                // Result blocks until the server task has read the request and answered.
                Assert.Equal("GET /closeApp/ HTTP/1.1", request.Result);
            }
            finally
            {
                listener.Stop();
                Directory.Delete(isUsersRootNew ? usersRoot : Path.Combine(usersRoot, "telritor-test-user"), true);
            }
        }

        [Fact]
        public void CredentialLaunch_TriesTheNextServicePortWhenOneRefuses()
        {
            // Nothing listens on the first port, 9102; the service answers on the second.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 5362);
            Task<string> request = AnswerOnce(listener, "success");
            try
            {
                Assert.True(InstallerHelper.TelritorServiceForAutoLaunchWithCredentialsNancyCall("Y3JlZA"));
                Assert.Equal("GET /launchWithAutoLogin/a?launchCredentials=Y3JlZA HTTP/1.1", request.Result);
            }
            finally
            {
                // Stop releases the fixed port. It also ends a pending AcceptTcpClient with an
                // exception, so the server task cannot wait forever.
                listener.Stop();
            }
        }
    }
}
