using Nancy;

namespace Telritor.Installer
{
    /// <summary>
    /// What the web page asks of the installer's local server (NancyHelper).
    /// </summary>
    public class InstallerNancyModule : NancyModule
    {
        public InstallerNancyModule()
        {
            // The page polls the install status; once it has the user's launch credentials it
            // passes them along, and the installer launches the app with them when it is done.
            Get["/getTelritorInfo"] = parameters =>
            {
                string launchCredentials = Request.Query["launchCredentials"];
                if (!string.IsNullOrEmpty(launchCredentials))
                {
                    InstallerWindow.CredentialsForAutoLaunchReceived(launchCredentials);
                }
                return InstallerHelper.InstallerStatus;
            };
        }
    }
}
