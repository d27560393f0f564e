/*
 * Holds the installer's fixed English texts as public constants: message bodies, dialog captions
 * and button labels, grouped by nested regions. The class has no state and no methods, so when and
 * how each text is used rests wholly with callers. These are const, so their values are copied
 * into every assembly that reads them at compile time, and an edited text appears only after those
 * assemblies are rebuilt.
 */
namespace Telritor.Installer
{
    /// <summary>
    /// Constants of Strings
    /// </summary>
    public static class StringConstants
    {
        #region messages
        public const string WB_MSG_FRAMEWORK_REQUIRED = "Please install Microsoft .NET Framework 4.5 or higher to install Telritor.";

        public const string WB_MSG_REPAIR_FRAMEWORK = "Please repair your installed Microsoft .NET Framework to installTelritor";

        public const string WB_MSG_ERROR_WHILE_INSTALLING = "Error occurred while installing application.";

        /// <summary>
        /// Holds the same text as WB_MSG_CAPTION_CLOSE_INSATLLER, so a message and caption taken
        /// from both read alike.
        /// </summary>
        public const string WB_MSG_CONFORM_CLOSE = "Close installer?";

        public const string WB_MSG_REBOOT_REQUIRED = "Telritor Desktop App was installed. Please restart your system.";

        public const string WB_MSG_ALREADY_INSTALL_UPTODATE = "Telritor Desktop App was already installed and up-to-date. Please uninstall previous version and then try again.";

        /// <summary>
        /// Differs from WB_MSG_ALREADY_INSTALL_UPTODATE only in its second sentence, which asks for
        /// a restart instead of an uninstall.
        /// </summary>
        public const string WB_MSG_ALREADY_INSTALL_UPTODATE_WITH_RESTART = "Telritor Desktop App was already installed and up-to-date. Please restart your computer if you are facing any problem.";

        public const string WB_MSG_NEED_TO_INSTALL_MANUALLY = "Telritor Desktop App needs to be uninstalled manually. Please uninstall previous version and then try again.";

        /// <summary>
        /// Repeats the second sentence of WB_MSG_NEED_TO_INSTALL_MANUALLY on its own.
        /// </summary>
        public const string WB_MSG_NEED_TO_INSTALL_MANUALLY_TXT_MSG = "Please uninstall previous version and then try again.";

        public const string WB_MSG_TRY_AFTER_SOME_TIME_TXT_MSG = "Could not exit Telritor. Please manually exit it and then try again.";

        public const string WB_MSG_FATAL_ERROR = "Error occurred while installing Telritor Desktop App.";

        /// <summary>
        /// Extends WB_MSG_FATAL_ERROR with a request to restart and try again.
        /// </summary>
        public const string WB_MSG_FATAL_ERROR_WITH_RESTART = "Error occurred while installing Telritor Desktop App. Please restart your computer and then try again.";

        /// <summary>
        /// Worded as a yes-or-no question about closing the running app, and
        /// WB_MSG_CAPTION_CLOSE_APP has matching wording.
        /// </summary>
        public const string WB_MSG_TELRITOR_DESKTOP_APP_RUNNING = "You need to close Telritor Desktop App before installation. Do you want to close the same?";

        /// <summary>
        /// Worded as a yes-or-no question about restarting, and WB_MSG_NOTABLETORESTART is the text
        /// for a restart that could not be made.
        /// </summary>
        public const string WB_MSG_REBOOT_CONFORM_CLOSE = "Are you sure you want to restart your computer?";

        public const string WB_MSG_NOTABLETORESTART = "Could not restart your computer. Please restart manually.";

        public const string WB_MSG_NOTABLETOOPENBROWSER = "Could not open the link. Please change default browser of the computer.";

        public const string WB_MSG_OLD_INSTALLER = "Latest version of installer is available. Please download latest installer and then try again.";

        public const string WB_MSG_DOWNLOAD_PACKAGE_AGAIN = "Could not find downloaded package. Please download the package again.";

        public const string WB_MSG_RESTART_BROWSER = "Please restart all opened browsers for proper communication with Telritor Desktop App.";

        public const string WB_MSG_LOW_DISK_SPACE_ERROR = "Could not install Telritor Desktop App due to low disk space. Please free some disk space on your computer and then try again.";

        #region Captions
        /// <summary>
        /// Short dialog titles follow, most named after the message they pair with, such as
        /// WB_MSG_CAPTION_LOW_DISK_SPACE for WB_MSG_LOW_DISK_SPACE_ERROR.
        /// </summary>
        public const string WB_MSG_CAPTION_INSTALLER_ERROR = "Installation error";

        public const string WB_MSG_CAPTION_INFORMATION = "Information";

        public const string WB_MSG_CAPTION_REBOOT_REQUIRED = "Restart required";

        public const string WB_MSG_CAPTION_CLOSE_INSATLLER = "Close installer?";

        public const string WB_MSG_CAPTION_CLOSE_APP = "Close Telritor Desktop App?";

        public const string WB_MSG_CAPTION_OLD_INSTALLER = "Closing installer";

        public const string WB_MSG_CAPTION_DOWNLOAD_PACKAGE_AGAIN = "Download package again";

        public const string WB_MSG_CAPTION_RESTART_BROWSER = "Restart opened browsers";

        public const string WB_MSG_CAPTION_LOW_DISK_SPACE = "Low disk space";
        #endregion

        /// <summary>
        /// Button labels sit outside the Captions region but inside the messages region.
        /// </summary>
        public const string WB_MSG_BTN_CLOSE = "Close";

        public const string WB_MSG_BTN_CANCEL = "Cancel";

        #endregion
    }
}
