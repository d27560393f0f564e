using System.Linq;

namespace Telritor.Solution
{
    /// <summary>
    /// Single home for product names, paths, registry keys and addresses. Most values are built
    /// from CompanyName or AppDisplayName, so changing one changes every string derived from it.
    /// Const values are copied into other assemblies when those are compiled, so they must be
    /// rebuilt to see a change.
    /// </summary>
    public static class ProductInfo
    {
        #region Publishers
        /* For all publishers there will be a separate EXE, but all EXE will use the same Source code hence use below boolean to identify the EXE */
        public const bool IsBuildForOtherThanTelritor = false;
        public const string FriendlyNameForMailTo = "Telritor Desktop Application";
        public const string DesktopFolderShortCutToolTip = "Open Telritor folder";
        public const string UserProfileShortCutToolTip = "Open Telritor Your Stuff folder";
        #endregion


        #region General Naming
        // used binary DLL files and app when we deleted non-using assemblies besides current running.
        public const string LowerCaseForDlls = "telritor";

        // Company's name.
        public const string CompanyName = "Telritor";
        public const string FullCompanyName = "Telritor Inc.";
        
        // App name
        public const string AppName = ProductInfo.CompanyName;
        public const string AppDisplayName = ProductInfo.CompanyName;
        /// <summary>
        /// "Telritor Desktop App".
        /// </summary>
        public const string AppFullDisplayName = ProductInfo.CompanyName + " Desktop App";
        
        // CopyRight
        public const string CopyRight = "Copyright © Telritor Inc., 2017";

        // App's Process name for Entire Application
        public const string DesktopAppProcessName = ProductInfo.CompanyName;
        /// <summary>
        /// "telritor.vshost", the process name when the app runs under the Visual Studio hosting
        /// process.
        /// </summary>
        public const string DesktopAppVisualStudioProcessName = ProductInfo.LowerCaseForDlls + ".vshost";

        // AppData folder name, 'Your Stuff' folder, Product folder name (in Your Stuff)
        public const string AppDataFolderName = ProductInfo.CompanyName;
        /// <summary>
        /// "Telritor Your Stuff".
        /// </summary>
        public const string AppYourStuffDirectoryName = ProductInfo.AppDisplayName + " Your Stuff";
        /// <summary>
        /// "Telritor folder".
        /// </summary>
        public const string AppProductFolderName = ProductInfo.AppDisplayName + " folder";
        // file contain name of current user when switch account
        public const string CurrentUserFileName = "currentuser.da";

        public const string ShellDisplayName = ProductInfo.AppDisplayName;
        public const string ServiceDisplayName = ProductInfo.AppDisplayName + " Service";
        /// <summary>
        /// "Telritor.url" and "Telritor.lnk". These are static fields rather than constants, so they
        /// are set when the type is initialised and can be reassigned.
        /// </summary>
        public static string ProductUrl = ProductInfo.AppDisplayName + ".url";
        public static string ProductLink = ProductInfo.AppDisplayName + ".lnk";

        // Executable names
        public const string ExecutableFileName = ProductInfo.CompanyName + ".exe";
        /// <summary>
        /// "Telritor-Win-Installer.exe".
        /// </summary>
        public const string WinInstallerExecutableFileName = ProductInfo.AppDisplayName + "-Win-Installer.exe";
        /// <summary>
        /// "Telritor.LocalService.exe".
        /// </summary>
        public const string ServiceExecutableFileName = ProductInfo.AppDisplayName + ".LocalService.exe";
        public const string InstallerExecutableFileName = ProductInfo.AppDisplayName + "-Installer.exe";

        // for removing set as default email client
        public const string MailToName = ProductInfo.AppDisplayName + ".MailTo";

        //For installer
        public const string StartupInstallTaskName = ProductInfo.AppDisplayName + "InstallOnStartup";

        //For Supporting Certificate
        public const string CertificateFriendlyName = "Telritor";

        //Certificate For registering MSI in local machine through console app.
        public const string InstallerCertificateFriendlyName = ProductInfo.AppDisplayName + "Installer";

        #region Scheduler Windows Tasks

        /// <summary>
        /// "TelritorUpdateTask", with no space between the parts.
        /// </summary>
        public const string SchedulerAppUpdateTaskName = ProductInfo.AppDisplayName + "UpdateTask";

        #endregion


        #region Installer naming
        public const string InstallerShortCutName = ProductInfo.AppDisplayName + " Installer";
        public const string InstallerShortCutLinkName = ProductInfo.AppDisplayName + " Installer";
        /// <summary>
        /// Includes the leading dot, so it is appended straight onto a base name.
        /// </summary>
        public const string DownloadFileExtention = ".telritor";
        /// <summary>
        /// Static rather than const, so unlike the other flags it can change at runtime.
        /// </summary>
        public static bool IsShowBackUpFeaturePopUp = false;
        #endregion

        #endregion

        //Autoplay and context-menu
        public const string MoveToApp = "Move to " + ProductInfo.AppDisplayName + " - Your Stuff folder";

        #region URLS
        // bases Url
        public const string MainWebUrl = "https://" + LowerCaseForDlls + ".example/";
        /// <summary>
        /// The value carries its own double quotes and uses backslashes: "https:\\Telritor.example",
        /// quotes included. It is not built from MainWebUrl.
        /// </summary>
        public const string HomePageUrl = "\"https:\\\\" + ProductInfo.AppDisplayName + ".example\"";

        public const string WhereIsServerUrlProduction = "https://wi." + ProductInfo.LowerCaseForDlls + ".example/index.php";
        public const string LoginUrlProduction = "https://login." + ProductInfo.LowerCaseForDlls + ".example";
        public const string TERMS_AND_CONDITION_STRING = ProductInfo.MainWebUrl + "terms";

        public const string PRIVACY_POLICY_URL_STRING = ProductInfo.MainWebUrl + "privacy";

        // URL for installers
        public const string Chrome64InstallerUrlProduction = ProductInfo.MainWebUrl + "installer/chromewin64";
        public const string Chrome32InstallerUrlProduction = ProductInfo.MainWebUrl + "installer/chromewin32";
        public const string Firefox64InstallerUrlProduction = ProductInfo.MainWebUrl + "installer/firefoxwin64";
        public const string Firefox32InstallerUrlProduction = ProductInfo.MainWebUrl + "installer/firefoxwin32";
        /// <summary>
        /// Ends with a slash, unlike the browser installer addresses above.
        /// </summary>
        public const string DotNetUrlProduction = ProductInfo.MainWebUrl + "installer/dotnet/";




        #endregion

        //  copy link on web site, short cut desc of url
        public const string FileFolderMenuTextViewOnWeb = "View on " + LowerCaseForDlls + ".example";
        /// <summary>
        /// Keeps a trailing space after the host name.
        /// </summary>
        public const string ShortCutDescription = "Upload file at " + LowerCaseForDlls + ".example ";

        public const bool IsDefaultEmailClientFeatureEnabled = true;
        public const bool IsAutoImportEmailFeatureEnabled = true;

        public const string TaskSendToLink = "As attachment in "+ ProductInfo.AppDisplayName;

        public const string LogFolderBeforeZip = "TelritorLogs";

        /// <summary>
        /// {0} is supplied by the caller and {1} must be a DateTime. hh is a 12-hour clock, so tt
        /// (AM/PM) is what keeps morning and afternoon package names apart.
        /// </summary>
        public const string LogPackageNameFormat = "TelritorLogs-{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.zip";

        public const bool IsBackFeatureEnabled = true;
        public const bool IsSignUpFeatureEnabled = true;

        public const string TagLine = "Collaboration with BUZZ!";

        public const string UploadLogFileMsgOtherThanTelritor = "Please provide log file to support@telritor.example";
        #region Registry
    
     // registry strings
        public const string RegistryAppName = ProductInfo.AppDisplayName;
        public const string RegistryMainKey = @"SOFTWARE\" + ProductInfo.AppDisplayName;
        /// <summary>
        /// "SOFTWARE\Telritor\Capabilities", a subkey of RegistryMainKey.
        /// </summary>
        public const string RegistryCapabilitiesKey = @"SOFTWARE\" + ProductInfo.AppDisplayName + @"\Capabilities";

        // file names
        public const string MsiExecutableFileName = "wbsetup.msi";
        /// <summary>
        /// Uses a constant declared further down; declaration order does not matter for consts. The
        /// result is "DesktopApp.ShellOverlay.dll".
        /// </summary>
        public const string ShellOverlayDllName = ProductInfo.ShellOverlayString + ".dll";
        public const string ShellMenuDllName = ProductInfo.RegProductShellMenu + ".dll";
        public const string SendToDllName = "DesktopApp.SendTo.dll";

        // programs shown in Outlook drop down list
        public const string RegClientMail = @"SOFTWARE\Clients\Mail";
        public const string RegStartMenuInternet = @"SOFTWARE\Clients\StartMenuInternet";
        /// <summary>
        /// The 32-bit registry view on 64-bit Windows.
        /// </summary>
        public const string RegStartMenuInternetWow = @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet";

        // for finding whether desktop app installed already or not
        public const string UpgradeCodeRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";
        #endregion
        /// <summary>
        /// Relative, with no drive or user folder in front: "AppData\Roaming\Telritor".
        /// </summary>
        public const string AllUsersDatabasePath = @"AppData\Roaming\" + ProductInfo.AppDisplayName;
        #region Scheduling task and service descriptions
        public const string UpdateAppTaskDescription = "Keeps your " + ProductInfo.AppFullDisplayName + " up to date. If this task is disabled or stopped, your " + ProductInfo.AppFullDisplayName + " will not be kept up to date, meaning security vulnerabilities that may arise cannot be fixed and features may not work. This task uninstalls itself when there is no " + ProductInfo.AppFullDisplayName + " using it.";
      

        public const string ServiceDescription = "Keeps your " + ProductInfo.AppFullDisplayName + " up-to-date. If this service is disabled or stopped, meaning security vulnerabilities that may arise cannot be fixed and Desktop App features may not work as expected. This service uninstalls automatically during " + ProductInfo.AppDisplayName + " Desktop App uninstallation.";

        #endregion

        /// <summary>
        /// The port is part of the address, so uploads go to 1576 rather than the https default.
        /// </summary>
        public const string LogFileUrl = "https://logfiles." + LowerCaseForDlls + ".example:1576/";
        public const string UploadLogFileMsgForTelritor = "Please upload it at " + ProductInfo.LogFileUrl;
        /// <summary>
        /// Starts with a space so the text reads on directly after a file name.
        /// </summary>
        public const string UploadLogFileMsg = " was created successfully." + "\n" + ProductInfo.UploadLogFileMsgOtherThanTelritor;

        #region Registry Keys
        // for Icon overlay
        public const string ShellIconOverlayRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers\";

        // names of icon overlay prefix with digits for sorting order
        public const string SyncStatusSynced = "1" + ProductInfo.AppDisplayName + "Synced";
        public const string SyncStatusSyncing = "2" + ProductInfo.AppDisplayName + "Syncing";
        public const string SyncStatusWaiting = "3" + ProductInfo.AppDisplayName + "Waiting";
        public const string SyncStatusSyncedWithStar = "4" + ProductInfo.AppDisplayName + "SyncedWithStar";
        public const string SyncStatusSyncOff = "5" + ProductInfo.AppDisplayName + "SyncOff";
        public const string SyncStatusConflict = "6" + ProductInfo.AppDisplayName + "Conflict";
        /// <summary>
        /// The prefixes run 1 to 7 and sort as text. An eighth status takes "8"; a prefix of "10"
        /// would sort before "2".
        /// </summary>
        public const string SyncStatusOutOfSpace = "7" + ProductInfo.AppDisplayName + "OutOfSpace";

        // keys for RegistryRead from
        public const string SyncStatusSynced2Space = "  \"" + SyncStatusSynced + "\"";
        public const string SyncStatusSyncing2Space = "  \"" + SyncStatusSyncing + "\"";
        public const string SyncStatusWaiting2Space = "  \"" + SyncStatusWaiting + "\"";
        public const string SyncStatusSyncedWithStar2Space = "  \"" + SyncStatusSyncedWithStar + "\"";
        public const string SyncStatusSyncOff2Space = "  \"" + SyncStatusSyncOff + "\"";
        public const string SyncStatusConflict2Space = "  \"" + SyncStatusConflict + "\"";
        public const string SyncStatusOutOfSpace2Space = "  \"" + SyncStatusOutOfSpace + "\"";

        //items are read at 4 spaces lines(ID format in read file)
        public const string SyncStatusSynced4Space = "    \"" + SyncStatusSynced + "\"";
        public const string SyncStatusSyncing4Space = "    \"" + SyncStatusSyncing + "\"";
        public const string SyncStatusWaiting4Space = "    \"" + SyncStatusWaiting + "\"";
        public const string SyncStatusSyncedWithStar4Space = "    \"" + SyncStatusSyncedWithStar + "\"";
        public const string SyncStatusSyncOff4Space = "    \"" + SyncStatusSyncOff + "\"";
        public const string SyncStatusConflict4Space = "    \"" + SyncStatusConflict + "\"";
        public const string SyncStatusOutOfSpace4Space = "    \"" + SyncStatusOutOfSpace + "\"";

        //default string written in registry ClassKey to identify the status icon
        public const string ClassSynced = "DesktopAppSynced";
        public const string ClassSyncing = "DesktopAppSyncing";
        public const string ClassWaiting = "DesktopAppWaiting";
        public const string ClassSyncedWithStar = "DesktopAppSyncedWithStar";
        public const string ClassSyncOff = "DesktopAppSyncOff";
        public const string ClassConflict = "DesktopAppConflict";
        public const string ClassOutOfSpace = "DesktopAppOutOfSpace";

        /// <summary>
        /// Holds no company name, so these DLL names stay the same whatever CompanyName is.
        /// </summary>
        public const string ShellOverlayString = "DesktopApp.ShellOverlay";
        public const string RegSoftwareClasses = @"SOFTWARE\Classes\";
        /// <summary>
        /// Trailing backslash, so a CLSID string is appended directly.
        /// </summary>
        public const string RegSoftwareClassesId = @"SOFTWARE\Classes\CLSID\";
        public const string RegProductShellMenu = "DesktopApp.ShellMenu";
        #endregion
    }
}
