namespace Telritor.Installer
{
    /// <summary>
    /// Installer status
    /// </summary>
    public enum InstallerStatus
    {
        /// <summary>
        /// Downloading package
        /// </summary>
        Downloading,

        /// <summary>
        /// Installing package
        /// </summary>
        Installing,

        /// <summary>
        /// Installation completed
        /// </summary>
        Completed,

        /// <summary>
        /// Skip status.
        /// </summary>
        Skip
    }
}
