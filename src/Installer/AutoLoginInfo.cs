namespace Telritor.Installer
{
    /// <summary>
    /// The JSON inside the launch credentials the web page hands over (Base64 of Base64 of this
    /// JSON); InstallerHelper.GetLaunchAutoLoginInfo decodes it.
    /// </summary>
    public class AutoLoginInfo
    {
        /// <summary>
        /// "yes" or "no" in any case; anything else counts as not set.
        /// </summary>
        public string IsSeeMyContactsInTelritor { get; set; }
    }
}
