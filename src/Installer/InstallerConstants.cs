namespace Telritor.Installer
{
    public static class InstallerConstants
    {
        /// <summary>
        /// The installer's own local server ports, tried in this order. None is the app's 9101 or
        /// one of the service's ports in InstallerHelper.
        /// </summary>
        public static readonly string[] NANCYPORTS_FOR_WIN_INSTALLER = new string[] { "9103", "5364", "12461", "13088", "19616" };
    }
}
