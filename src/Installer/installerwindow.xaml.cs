/*
 * Drives a borderless installer window that gets the desktop app's package, installs it, can fetch
 * and run a browser installer, and then launches the app or offers a restart. Control starts in
 * the Loaded handler and moves to a background task. That task checks the installer and package
 * versions against the server, looks for a package already on disk by hash, and then either
 * downloads the package under a stall timer or goes straight to installing. Installation first
 * asks the running app to exit, then runs the package on a BackgroundWorker while a 100 ms timer
 * polls a temp progress file. ShowPanel picks each screen from an InstallationStatus value, and a
 * one-second skip timer reports Skip when nothing changes for too long. When IsRunByScheduler is
 * set, screens and dialogs are suppressed, and the error and completion handlers end the process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telritor.DialogService;
using Telritor.Helpers;

namespace Telritor.Installer
{
    public partial class InstallerWindow : Window
    {
        /// <summary>
        /// Label texts exposed as static read-only properties. With DataContext set to the window,
        /// markup bindings can read them, and ShowInstallError falls back to
        /// WB_TXTBLK_ERROR_IN_INSTALLING when it is given no message.
        /// </summary>
        public static string WB_BTN_DOWNLOAD { get { return "Download and Install"; } }
        public static string WB_TXTBLK_SELECT_LANGUAGE { get { return "Select your language:"; } }
        public static string WB_TXTBLK_DOWNLOADING_IN_PROGRESS { get { return "Downloading"; } }
        public static string WB_TXTBLK_DESKTOP_APP { get { return "Desktop app"; } }
        public static string WB_TXTBLK_ERROR_IN_DOWNLOADING { get { return "Download error."; } }
        public static string WB_TXTBLK_USER_ACCEPTANCE { get { return "By clicking 'Next' you agree to Telritor"; } }
        public static string WB_TXTBLK_AND { get { return "and"; } }
        public static string WB_TXTBLK_INSTALLING_IN_PROGRESS { get { return "Installing"; } }
        public static string WB_TXTBLK_DOWN_INSTALLING_BROWSER_IN_PROGRESS { get { return "Telritor runs best on Google Chrome. Installing Chrome... This may take a few minutes."; } }
        public static string WB_TXTBLK_STARTING_IN_PROGRESS { get { return "Starting"; } }
        public static string WB_TXTBLK_INSTALLING_WAITING { get { return "Gracefully exiting Telritor. This may take up to 5 minutes."; } }
        public static string WB_TXTBLK_ERROR_IN_INSTALLING { get { return "Installation error."; } }
        public static string WB_TXTBLK_INSTALL_SUCCESSFULLY { get { return "Telritor Desktop App was installed."; } }
        public static string WB_CHKBOX_CHK_TELRITOR_STARTUP { get { return "Start Telritor whenever your system starts"; } }
        public static string WB_CHKBOX_CHK_DESKSTOPAPP_STARTUP { get { return "Start Telritor Desktop App whenever your system starts"; } }
        public static string WB_CHKBOX_CHK_DEFAULT_HOMEPAGE { get { return "Make Telritor my homepage for Internet Explorer and Firefox."; } }
        public static string WB_CHKBOX_CHK_AUTO_IMPORT_MAIL_CONTACT { get { return "Import your contacts into Telritor for a faster and better experience."; } }
        public static string WB_BTN_RETRY_DOWNLOAD { get { return "Retry"; } }
        public static string WB_BTN_TERM_OF_USE { get { return "Terms"; } }
        public static string WB_BTN_PRIVACY_POLICY { get { return "Privacy."; } }
        public static string WB_BTN_I_AGREE { get { return "Next"; } }
        public static string WB_BTN_RETRY_INSTALL { get { return "Retry"; } }
        public static string WB_BTN_RESTART_COMPUTER { get { return "Restart Computer"; } }
        public static string WB_BTN_LAUNCH { get { return "Start Telritor"; } }
        public static string WB_BTN_TOOLTIP_MINIMIZE { get { return "Minimize"; } }
        public static string WB_BTN_TOOLTIP_CLOSE { get { return "Close"; } }
        public static string WB_BTN_TOOLTIP_START_SLIDESHOW { get { return "Start slideshow"; } }
        public static string WB_BTN_TOOLTIP_PAUSE_SLIDESHOW { get { return "Pause slideshow"; } }
        /// <summary>
        /// Read only once, in the constructor, to show or hide the contact-import checkbox.
        /// Changing it after the window is built has no effect on that checkbox.
        /// </summary>
        public static bool IsAutoImportFeatureEnabled { get; set; }

        /// <summary>
        /// Package target path. It starts at a fixed name in the common application data folder. It
        /// is later replaced by a developer package, a hash-matched local file, a copy from a user
        /// folder, or an alternate name when the default is taken. InstallMsiTask installs whatever
        /// path it holds at that moment.
        /// </summary>
        string mMsiFileFinal = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            "Telritor", "wbsetup.msi");
        /// <summary>
        /// Temp file that MsiInstallProgressTimer_Elapsed polls every 100 ms for an installation
        /// percentage. It is deleted before a download attempt and again after each package run, so
        /// a value from an earlier run is not read as current progress.
        /// </summary>
        string mInstallerProgressFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
            "InstallationProgress.txt");
        /// <summary>
        /// Static and recomputed by CheckForUpdateOrFirstInstall; it becomes true only when no
        /// registered version is found. It decides whether the terms screen can appear, whether
        /// UnregisterShellAndRestartExp runs before the package, and which launch call follows
        /// completion.
        /// </summary>
        static bool mIsInstallMsiFirstTime = false;
        /// <summary>
        /// Server answer for the installer itself. Only its Url presence and PackageVersion are
        /// used; a null or URL-less answer stops a manual run.
        /// </summary>
        InstallerService.DownloadAppResponse mLatestInstallerInfo;
        /// <summary>
        /// Server answer for the package. Url is downloaded, and Hash validates every candidate
        /// file. Size filters local files and turns received bytes into a percentage.
        /// PackageVersion and IsManualUninstallationRequired feed CheckForUpdateOrFirstInstall.
        /// </summary>
        InstallerService.DownloadAppResponse mLatestMsiInfo;
        NancyHelper mNancyHelper;
        /// <summary>
        /// Client for the package download. A new one is created per attempt, and it is unhooked
        /// and disposed when that download completes.
        /// </summary>
        System.Net.WebClient mMsiDownloaderWebClient;
        DateTime mMsiDownloadStartTime;
        /// <summary>
        /// Stall detector for the package download, ticking every 30 s. It is created by
        /// StartMsiDownloadProgressTimer and stopped on success or in ShowDownloadError.
        /// </summary>
        System.Timers.Timer mMsiDownloadProgressTimer;
        /// <summary>
        /// Polls the progress file during installation. It is built before the worker starts but
        /// only started inside InstallMsiTask, right before the package run.
        /// </summary>
        System.Timers.Timer mMsiInstallProgressTimer;
        /// <summary>
        /// Byte count seen at the previous stall-timer tick. If mMsiCurrentReceivedByteCount still
        /// equals it at the next tick, no data arrived for 30 s.
        /// </summary>
        long mMsiLastReceivedByteCount;
        /// <summary>
        /// Latest BytesReceived from the progress event; the stall timer reads it from a pool
        /// thread.
        /// </summary>
        long mMsiCurrentReceivedByteCount;
        /// <summary>
        /// Last percentage read from the progress file. Only a change in this value resets the skip
        /// counter.
        /// </summary>
        double mLastReceivedPercentage;
        /// <summary>
        /// Cleared by InstallMsiTask when the package file is missing. RunWorkerCompleted turns
        /// that into the download error screen with a dialog and sets it back to true.
        /// </summary>
        bool mIsMsiFileFound = false;
        /// <summary>
        /// Set from InstallerHelper.KillExplorer after each package run and forced true by the 3010
        /// branch. It picks the completion screen, shows the Reboot buttons and holds back the
        /// first-install launch.
        /// </summary>
        bool mIsRebootRequired = false;

        /// <summary>
        /// Set only when a scheduled run cannot get the installer info. It then skips the package
        /// version checks and the local search, and trusts the file matched by MsiFileHashFromArgs.
        /// </summary>
        bool IsDontCheckVersion = false;
        /// <summary>
        /// Static, so it applies to every instance and survives retries. A non-empty value makes
        /// StartTelritorAsPerRequirementTaskHandler launch with these credentials ahead of every
        /// other launch choice.
        /// </summary>
        static string mCredentialsForAutoLaunch = "";
        /// <summary>
        /// Result of InstallerHelper.IsSeeMyContactsInTelritor. Any non-empty value makes
        /// IsShowInstallScreenFun false, which skips the terms screen and ends the waits for it
        /// early. It is also passed to ExecuteMsi.
        /// </summary>
        static string mIsSeeMyContactsInTelritor = "";
        /// <summary>
        /// Becomes true once the INSTALL screen is shown and is never reset. It is passed to
        /// ExecuteMsi as whether the terms screen was shown.
        /// </summary>
        static bool IsShownTermsAndConditionScreen = false;

        /// <summary>
        /// Worker that runs InstallMsiTask. While it is busy, OnClosing refuses to close the
        /// window.
        /// </summary>
        BackgroundWorker mMsiInstallationWorker;
        /// <summary>
        /// Set by the browser download's completion handler or by an early failure in
        /// StartDownloadAnyFileProcess. ShowDownloadAndInstallBrowser polls it, and
        /// StartBrowserDownloadProcess checks it so a retry does not start a second download.
        /// </summary>
        bool mIsDownloadingAnyFileCompleted = false;
        /// <summary>
        /// Whether a browser should be fetched and installed after the package. It is computed only
        /// for manual runs, so scheduled runs keep false and never take the browser branches.
        /// </summary>
        bool mIsDownloadAndInstallBrowser = false;
        bool mIsErrorInDownloadingAnyFile = false;
        /// <summary>
        /// Replaced by a new client in StartDownloadAnyFileProcess. DownloadAnyFileCompleted and
        /// Dispose act on whichever instance the field holds at the time.
        /// </summary>
        System.Net.WebClient mWebClientForDownloadingAnyFile = new System.Net.WebClient();
        /// <summary>
        /// Parent folder of the assembly's folder plus a fixed file name. For an assembly at
        /// C:\a\b\c\x.exe the path is that name inside C:\a\b. If a file already sits there,
        /// StartDownloadAnyFileProcess switches to an alternate name.
        /// </summary>
        string mChromeInstallerPathInTempFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(InstallerWindow)).Location)), "ChromeInstaller.exe");
        /// <summary>
        /// Set only after a successful browser download, together with the silent-install
        /// arguments. Empty means nothing to run, and ShowDownloadAndInstallBrowser then goes
        /// straight to completion.
        /// </summary>
        string mDownloadedAnyFilePath = string.Empty;
        string mDownloadedAnyFileArgs = string.Empty;
        /// <summary>
        /// Worker that runs InstallBrowserTask, created on the UI thread by
        /// StartBrowserInstallationProcess.
        /// </summary>
        BackgroundWorker mBrowserInstallationWorker;

        /// <summary>
        /// Advances the slideshow every 6,600 ms. CreateSlideShowTimer creates it once per window,
        /// and StopSlideShowTimer or Dispose releases it.
        /// </summary>
        System.Timers.Timer mSlideShowTimer = null;
        /// <summary>
        /// Index of the slide last shown. Ticks move it up to 12, and the tick after 12 resets it
        /// to 0 and marks one full cycle.
        /// </summary>
        int mCurrentImageCounter = 1;
        /// <summary>
        /// Gate for WaitForSlideShowCompletion, which holds completion screens until the slideshow
        /// has run through once. CheckForUpdateOrFirstInstall sets it directly when the package is
        /// already up to date.
        /// </summary>
        bool mIsSlideShowCompletedAtleastOnce = false;
        /// <summary>
        /// True while the INSTALL screen is up, so ticks that were already queued do nothing.
        /// UpdateSlideShowTimerStatus uses it to know the timer must be restarted.
        /// </summary>
        bool mIsPauseSlideShow = false;

        /// <summary>
        /// One-second timer that reports Skip once mSkipCounter reaches mMaxSkipCounter. It is
        /// created on the first download attempt and kept across retries.
        /// </summary>
        System.Timers.Timer mSkipTimer = null;
        /// <summary>
        /// Seconds since the last sign of progress. ShowPanel, download progress, install
        /// percentage changes and StartMsiInstallationTask reset it.
        /// </summary>
        int mSkipCounter = 0;
        /// <summary>
        /// Threshold in ticks for the skip report. It is 20 at start; UpdateMaxSkipCounter raises
        /// it to 30 below 50 % install progress and to 60 from 50 % on.
        /// </summary>
        int mMaxSkipCounter = 20;
        /// <summary>
        /// Suspends counting while the code waits up to 30 s for credentials, so that wait does not
        /// count toward Skip.
        /// </summary>
        bool mIsStopSkipCounter = false;
        /// <summary>
        /// Upper bound of one-second checks for the running app to exit before a kill is tried. 300
        /// checks give about five minutes, matching the waiting-screen text.
        /// </summary>
        int mMaxWaitTimeForExitingTelritorInSeconds = 300;
        /// <summary>
        /// 1 enables the installer and package version checks. It is overwritten from
        /// InstallerHelper.IsCheckInstallerVersion at the start of every download attempt. Any
        /// other value makes CheckForUpdateOrFirstInstall return true without reading versions.
        /// </summary>
        int mIsCheckInstallerVersion = 1;

        /// <summary>
        /// Makes Dispose release the owned timers, clients and workers only once.
        /// </summary>
        bool IsDisposed;

        /// <summary>
        /// Package hash passed in for scheduled runs. It is used to find a local package when the
        /// installer info cannot be fetched.
        /// </summary>
        public static string MsiFileHashFromArgs = string.Empty;
        /// <summary>
        /// When true the window runs unattended. ShowPanel and key handling do nothing, dialogs are
        /// skipped, no browser is fetched, and the error and completion handlers end the process.
        /// </summary>
        public static bool IsRunByScheduler = false;

        /// <summary>
        /// Screen last applied by ShowPanelUi; Window_PreviewKeyDown uses it to decide what Enter
        /// and Alt+F4 do. It stays unchanged in scheduled runs, because ShowPanel returns before
        /// ShowPanelUi.
        /// </summary>
        InstallationStatus mLastInstallScreenStatus;
        /// <summary>
        /// Each value names one screen. ShowPanelUi maps it to exactly one visible panel and one
        /// visible border among a fixed set, and several values share a panel.
        /// </summary>
        enum InstallationStatus
        {
            DOWNLOAD,
            DOWNLOADING_INPROGRESS,
            DOWNLOADING_ERROR,
            INSTALL,
            INSTALL_WAITING,
            INSTALLATION_INPROGRESS,
            INSTALLATION_ERROR,
            INSTALLATION_COMPLETED,
            DOWNLOADING_INSTALLING_BROWSER,
            STARTING_DESKTOPAPP
        }
        /// <summary>
        /// Builds the window and wires Loaded to start the whole flow and Closed to release
        /// resources. An exception here is logged and swallowed, so any hook after the failing step
        /// is not attached.
        /// </summary>
        public InstallerWindow()
        {
            try
            {
                InitializeComponent();
                // Makes the window its own binding source, so markup can bind to its properties
                // such as the label texts.
                this.DataContext = this;
                InstallerLog.WriteToLogFile("Default Chrome path ---> : " + mChromeInstallerPathInTempFolder, string.Empty);
                InstallerLog.WriteToLogFile("Default Msi path ---> : " + mMsiFileFinal, string.Empty);
                this.Loaded += InstallerWindowLoaded;
                this.Closed += InstallerWindow_Closed;
                if (IsAutoImportFeatureEnabled)
                {
                    chkAutoImportMailContact.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chkAutoImportMailContact.Visibility = System.Windows.Visibility.Collapsed;
                    // Unchecking the hidden box matters because GetConfigFlags reads IsChecked
                    // whatever the visibility, and the value is passed to the package run.
                    chkAutoImportMailContact.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("InstallerWindow(). " + ex, string.Empty);
            }

        }

        /// <summary>
        /// Static entry for credentials. Storing them lets completion launch the app with them, and
        /// the derived contacts value switches off the terms screen for a first install.
        /// </summary>
        internal static void CredentialsForAutoLaunchReceived(string credentials)
        {
            mCredentialsForAutoLaunch = credentials;
            mIsSeeMyContactsInTelritor = InstallerHelper.IsSeeMyContactsInTelritor(credentials);
        }

        /// <summary>
        /// Loaded fires after the window is shown, so the first screen and the background work
        /// start only once the controls exist.
        /// </summary>
        private void InstallerWindowLoaded(object sender, RoutedEventArgs e)
        {
            StartMainProcess();
        }

        /// <summary>
        /// A left-button press drags the borderless window. DragMove throws when the button is no
        /// longer pressed; the catch only logs that.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("Window_MouseDown(object sender, MouseButtonEventArgs e). " + ex, string.Empty);
                }
            }
        }

        /// <summary>
        /// Maps keys to the visible screen's main button using mLastInstallScreenStatus; scheduled
        /// runs ignore keys entirely.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsRunByScheduler)
            {
                return;
            }

            // Alt+Space would open the system menu. Marking it handled suppresses that, and the
            // checks below still run for the same key.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }

            // Enter on the first download screen or the download error screen acts like Download
            // or Retry and reruns the whole check-and-download sequence.
            if (e.Key == System.Windows.Input.Key.Return &&
                (mLastInstallScreenStatus == InstallationStatus.DOWNLOAD || mLastInstallScreenStatus == InstallationStatus.DOWNLOADING_ERROR))
            {
                StartMsiDownloadTask();
                e.Handled = true;
                return;
            }

            // Enter on the terms screen or the install error screen acts like Next or Retry.
            // Handled is set first, so the key does not also reach a focused button.
            if (e.Key == System.Windows.Input.Key.Return &&
                (mLastInstallScreenStatus == InstallationStatus.INSTALL || mLastInstallScreenStatus == InstallationStatus.INSTALLATION_ERROR))
            {
                e.Handled = true;
                StartMsiInstallationTask();
                return;
            }

            // While a download or installation is running, Enter is swallowed so a focused button
            // cannot start a second run.
            if (e.Key == System.Windows.Input.Key.Return &&
                (mLastInstallScreenStatus == InstallationStatus.DOWNLOADING_INPROGRESS || mLastInstallScreenStatus == InstallationStatus.INSTALLATION_INPROGRESS))
            {
                e.Handled = true;
                return;
            }

            // Alt+F4 is blocked only on the INSTALLATION_INPROGRESS screen; OnClosing also cancels
            // closing while the install worker is busy.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == System.Windows.Input.Key.F4
                && mLastInstallScreenStatus == InstallationStatus.INSTALLATION_INPROGRESS)
            {
                e.Handled = true;
                return;
            }

            // Enter on the completed screen launches the app without credentials and closes the
            // window. On other screens, such as STARTING_DESKTOPAPP or INSTALL_WAITING, Enter
            // falls through unhandled.
            if (e.Key == System.Windows.Input.Key.Return &&
                 mLastInstallScreenStatus == InstallationStatus.INSTALLATION_COMPLETED)
            {
                e.Handled = true;
                InstallerHelper.LaunchTelritorApp(false, "");
                this.Close();
            }
        }

        /// <summary>
        /// Download and Retry both restart the full sequence through StartMsiDownloadTask.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            StartMsiDownloadTask();
            e.Handled = true;
        }

        /// <summary>
        /// Next on the terms screen and Retry on the install error screen. StartMsiInstallationTask
        /// repeats the version check before installing.
        /// </summary>
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            StartMsiInstallationTask();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// ShowPrivacyPolicy returns false when the link could not be opened. Exceptions from the
        /// fallback dialog are swallowed, so a click never throws.
        /// </summary>
        private void Privacy_Policy_Click(object sender, RoutedEventArgs e)
        {
            if (!InstallerHelper.ShowPrivacyPolicy())
            {
                try
                {
                    WBDialogs.Show(this, "Could not open the link. Please change default browser of the computer.",
                            "Information", WBDialogType.OK, WBDialogImageType.Information);
                }
                catch { }
            }
        }

        /// <summary>
        /// Same pattern as the privacy link, for the terms link.
        /// </summary>
        private void Terms_Click(object sender, RoutedEventArgs e)
        {
            if (!InstallerHelper.ShowTerms())
            {
                try
                {
                    WBDialogs.Show(this, "Could not open the link. Please change default browser of the computer.",
                            "Information", WBDialogType.OK, WBDialogImageType.Information);
                }
                catch { }
            }
        }
        /// <summary>
        /// Asks before restarting. If the dialog or RebootSystem throws, the error is logged and
        /// the user is told to restart manually.
        /// </summary>
        private void btnReboot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var wb_result = WBDialogs.Show(this, "Are you sure you want to restart your computer?",
                                                         "Restart required", WBDialogType.YesNo, WBDialogImageType.Question);
                if (wb_result == WBDialogResult.Yes)
                {
                    InstallerHelper.RebootSystem();
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Could not reboot the system " + ex, string.Empty);
                WBDialogs.Show(this, "Could not restart your computer. Please restart manually.",
                                      "Information", WBDialogType.OK, WBDialogImageType.Information);
            }
        }
        /// <summary>
        /// Launches the app without credentials, then closes the window, which runs Dispose through
        /// the Closed handler.
        /// </summary>
        private void btnLaunch_Click(object sender, RoutedEventArgs e)
        {
            InstallerHelper.LaunchTelritorApp(false, "");
            this.Close();
        }

        /// <summary>
        /// Reverts any maximise to normal size, keeping the fixed layout.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Cancels closing while the installation worker is busy. base.OnClosing still runs, so
        /// Closing subscribers see the cancel flag.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                if (mMsiInstallationWorker != null && mMsiInstallationWorker.IsBusy)
                {
                    e.Cancel = true;
                }
                base.OnClosing(e);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("OnClosing(CancelEventArgs e). " + ex, string.Empty);
            }
        }
        /// <summary>
        /// The completed and starting screens both use pnlInstallationCompleted, so on either one
        /// Close ends the process at once; on other screens the user must confirm. Environment.Exit
        /// ends the process rather than closing the window, so OnClosing plays no part here.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (pnlInstallationCompleted.Visibility == System.Windows.Visibility.Visible)
            {
                InstallerLog.WriteToLogFile("btnClose_Click(1). Closing application.", string.Empty);
                Environment.Exit(0);
            }
            else
            {
                // Custom captions: the Close button maps to WBDialogResult.Yes and Cancel to any
                // other result.
                var wb_result = WBDialogs.Show(this, "Close installer?", "Close installer?", "Close", "Cancel", WBDialogImageType.Question);
                if (wb_result == WBDialogResult.Yes)
                {
                    InstallerLog.WriteToLogFile("btnClose_Click(2). Closing application.", string.Empty);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Runs after a normal close, such as the one from btnLaunch_Click or Enter on the
        /// completed screen, and releases the owned resources.
        /// </summary>
        void InstallerWindow_Closed(object sender, EventArgs e)
        {
            InstallerLog.WriteToLogFile("InstallerWindow_Closed. -------> Check this", string.Empty);
            Dispose();
        }

        /// <summary>
        /// Compares the registered local version with the server's package version and decides
        /// whether installation goes on. It returns true to proceed and false when it has already
        /// moved to another screen. When mIsCheckInstallerVersion is not 1 it returns true and
        /// leaves mIsInstallMsiFirstTime as it was.
        /// </summary>
        public bool CheckForUpdateOrFirstInstall()
        {
            bool result = true;
            if (mIsCheckInstallerVersion == 1)
            {
                // new Version throws on a malformed server string. The callers' catch blocks turn
                // that into the download error screen from CheckMsiVersion or the install error
                // screen from StartMsiInstallationTask.
                Version serverMsiVersion = new Version(mLatestMsiInfo.PackageVersion);
                bool isMoreThenOneVersionAvailable = false;
                // Reset first, so each call recomputes it. It only becomes true in the branch
                // where no version is registered.
                mIsInstallMsiFirstTime = false;
                // Returns the registered version text, empty when nothing is registered, and sets
                // the flag when several versions are registered.
                string availableVersion = InstallerHelper.GetCurrentRegisteredVersion(ref isMoreThenOneVersionAvailable);
                // The checks do not stop at the first hit. With several registered versions the
                // comparison below still runs, so more than one dialog can appear while the result
                // stays false.
                if (isMoreThenOneVersionAvailable)
                {
                    // Scheduled runs skip the dialog; ShowInstallError then launches the app and
                    // ends the process instead of showing the error screen.
                    if (!IsRunByScheduler) { WBDialogs.Show(this, "Telritor Desktop App needs to be uninstalled manually. Please uninstall previous version and then try again.", "Information", WBDialogType.OK, WBDialogImageType.Information); }
                    InstallerLog.WriteToLogFile("Install().  More then one version available.", string.Empty);
                    ShowInstallError("Please uninstall previous version and then try again.");
                    result = false;
                }
                if (!string.IsNullOrEmpty(availableVersion))
                {
                    Version localMsiVersion = new Version(availableVersion);
                    if (localMsiVersion != null && !string.IsNullOrEmpty(localMsiVersion.ToString()))
                    {
                        // Example: local 3.1.0 against server 3.0.5 is newer than the server, so
                        // the user is told to uninstall and the error screen is shown.
                        if (localMsiVersion > serverMsiVersion)
                        {
                            if (!IsRunByScheduler) { WBDialogs.Show(this, "Telritor Desktop App needs to be uninstalled manually. Please uninstall previous version and then try again.", "Information", WBDialogType.OK, WBDialogImageType.Information); }
                            InstallerLog.WriteToLogFile("CheckForUpdateOrFirstInstall().  Current version is greater then server.", string.Empty);
                            ShowInstallError("Please uninstall previous version and then try again.");
                            result = false;
                        }
                        // An equal version counts as already installed. The slideshow gate is
                        // opened so completion is not held, the flow goes to the browser step or
                        // the completion screen, and false is returned so no package runs.
                        if (localMsiVersion == serverMsiVersion)
                        {
                            if (!IsRunByScheduler) { WBDialogs.Show(this, "Telritor Desktop App was already installed and up-to-date. Please uninstall previous version and then try again.", "Information", WBDialogType.OK, WBDialogImageType.Information); }
                            InstallerLog.WriteToLogFile("CheckForUpdateOrFirstInstall(). Current version is up to date.", string.Empty);
                            mIsSlideShowCompletedAtleastOnce = true;
                            if (mIsDownloadAndInstallBrowser && !mIsErrorInDownloadingAnyFile)
                            {
                                ShowDownloadAndInstallBrowser();
                            }
                            else
                            {
                                ShowInstallCompleted();
                            }
                            result = false;
                        }
                        // The server flag forces the manual-uninstall error whenever some version
                        // is registered, whatever the comparison found.
                        if (mLatestMsiInfo.IsManualUninstallationRequired)
                        {
                            if (!IsRunByScheduler) { WBDialogs.Show(this, "Telritor Desktop App needs to be uninstalled manually. Please uninstall previous version and then try again.", "Information", WBDialogType.OK, WBDialogImageType.Information); }
                            InstallerLog.WriteToLogFile("CheckForUpdateOrFirstInstall().  User need to install manually.", string.Empty);
                            ShowInstallError("Please uninstall previous version and then try again.");
                            result = false;
                        }
                    }
                }
                else
                {
                    // No registered version means a first install. That allows the terms screen
                    // and the launch without credentials after completion.
                    mIsInstallMsiFirstTime = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True only for a manual first install for which no contacts value has arrived. It decides
        /// whether the terms screen is shown and whether the 30-second waits keep going.
        /// </summary>
        bool IsShowInstallScreenFun()
        {
            return (!IsRunByScheduler) && mIsInstallMsiFirstTime && string.IsNullOrEmpty(mIsSeeMyContactsInTelritor);
        }

        /// <summary>
        /// Central screen switch, which scheduled runs skip entirely. A screen change counts as
        /// progress, so the skip counter is reset, and the slideshow is paused or resumed before
        /// the controls change. It touches WPF controls, so worker threads reach it through the
        /// dispatcher.
        /// </summary>
        private void ShowPanel(InstallationStatus installStatus)
        {
            if (IsRunByScheduler)
            {
                return;
            }

            ResetSkipCounter();
            UpdateSlideShowTimerStatus(installStatus);
            ShowPanelUi(installStatus);
        }

        /// <summary>
        /// Records the status for key handling and resets the close button and both progress bars
        /// to their defaults. Each case then sets every panel and border, so nothing from the
        /// previous screen stays visible.
        /// </summary>
        private void ShowPanelUi(InstallationStatus installStatus)
        {
            mLastInstallScreenStatus = installStatus;
            // Close is enabled by default and disabled below only for INSTALLATION_INPROGRESS and
            // DOWNLOADING_INSTALLING_BROWSER.
            this.btnClose.IsEnabled = true;
            this.InstallingProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            this.InstallingBrowserProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            switch (installStatus)
            {
                case InstallationStatus.DOWNLOAD:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Visible;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InstallationStatus.DOWNLOADING_INPROGRESS:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Visible;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InstallationStatus.DOWNLOADING_ERROR:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Visible;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    // Raised to the front, as are the terms, install error, completed and starting
                    // screens; progress screens are not raised.
                    MakeScreenFront();
                    break;
                case InstallationStatus.INSTALL:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Visible;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    // Recorded here so ExecuteMsi is told the terms screen was shown; nothing sets
                    // it back to false.
                    IsShownTermsAndConditionScreen = true;
                    MakeScreenFront();
                    break;
                case InstallationStatus.INSTALL_WAITING:
                    // The installing bar is visible on the waiting, in-progress and error screens,
                    // and it keeps the last percentage polled.
                    this.InstallingProgressBar.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Visible;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InstallationStatus.INSTALLATION_INPROGRESS:
                    // Close is disabled while the package runs. Together with the Alt+F4 block and
                    // OnClosing, the user cannot close the window from this screen.
                    this.btnClose.IsEnabled = false;
                    this.InstallingProgressBar.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Visible;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InstallationStatus.INSTALLATION_ERROR:
                    this.InstallingProgressBar.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Visible;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    MakeScreenFront();
                    break;
                case InstallationStatus.INSTALLATION_COMPLETED:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Visible;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Visible;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    MakeScreenFront();
                    break;
                case InstallationStatus.DOWNLOADING_INSTALLING_BROWSER:
                    // Close is also disabled during the browser step, which can wait up to 15
                    // minutes for the download before installing.
                    this.btnClose.IsEnabled = false;
                    this.InstallingBrowserProgressBar.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Visible;
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Visible;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InstallationStatus.STARTING_DESKTOPAPP:
                    this.pnlDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadingInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlInstallallationInProgressOrError.Visibility = System.Windows.Visibility.Collapsed;
                    // The starting screen shares the completion panel, so btnClose_Click treats it
                    // as finished and exits without asking.
                    this.pnlInstallationCompleted.Visibility = System.Windows.Visibility.Visible;

                    this.brdDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstall.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingWaiting.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdDownloadingInstallingBrowserInProgress.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallingError.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdInstallationCompleted.Visibility = System.Windows.Visibility.Collapsed;
                    this.brdStartingDesktopApp.Visibility = System.Windows.Visibility.Visible;
                    MakeScreenFront();
                    break;
            }
        }

        /// <summary>
        /// Synchronous screen switch for worker threads. The caller waits until the screen is
        /// applied, and errors are only logged inside the dispatched action.
        /// </summary>
        private void ShowPanelInvoke(InstallationStatus installStatus)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ShowPanel(installStatus);
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("ShowPanelInvoke() Exception : " + ex, string.Empty);
                }
            });
        }

        /// <summary>
        /// Posted without waiting. It shows the terms screen when IsShowInstallScreenFun allows it
        /// and leaves the next step to Next or Enter. Otherwise it shows progress and starts
        /// installation at once.
        /// </summary>
        private void ShowPanelBeginInvokeAndStartInstallation()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (IsShowInstallScreenFun())
                    {
                        ShowPanel(InstallationStatus.INSTALL);
                    }
                    else
                    {
                        ShowPanel(InstallationStatus.INSTALLATION_INPROGRESS);
                        StartMsiInstallationTask();
                    }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("ShowPanelBeginInvokeAndStartInstallation(). Dispatcher issue : " + ex, string.Empty);
                }
            }));
        }

        /// <summary>
        /// Turning Topmost on and off again raises the window above others without leaving it
        /// pinned; NativeHelper.ShowOnTop is called afterwards. Any exception is swallowed.
        /// </summary>
        private void MakeScreenFront()
        {
            try
            {
                this.Topmost = true;
                this.Show();
                this.WindowState = WindowState.Normal;
                this.Activate();
                this.Topmost = false;
                this.Focus();
                NativeHelper.ShowOnTop(this);
            }
            catch { }
        }

        /// <summary>
        /// A synchronous Invoke, so the calling worker stays blocked until the dialog is dismissed.
        /// The error screen that callers show next appears only after that.
        /// </summary>
        private void ShowLowDiskSpaceMessage()
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (!IsRunByScheduler) { WBDialogs.Show(this, "Could not install Telritor Desktop App due to low disk space. Please free some disk space on your computer and then try again.",
                                    "Low disk space", WBDialogType.OK, WBDialogImageType.Information); }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("ShowLowDiskSpaceMessage(). Dispatcher issue : " + ex, string.Empty);
                }
            });
        }

        /// <summary>
        /// Posts a dialog, skipped for scheduled runs, and then ends the process when the
        /// dispatched action runs. Callers also set isProceedFurther to false, so their worker path
        /// stops meanwhile.
        /// </summary>
        private void ShowMessage(string messageText, string caption, WBDialogType button, WBDialogImageType icon, bool isExit)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (!IsRunByScheduler)
                    {
                        WBDialogs.Show(this, messageText, caption, button, icon);
                    }
                    InstallerLog.WriteToLogFile("Closing application due to old installer version.", string.Empty);
                    Environment.Exit(0);

                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("ShowMessage(). Dispatcher issue : " + ex, string.Empty);
                }
            }));
        }

        /// <summary>
        /// Decides whether a browser must be fetched and starts that download alongside the package
        /// work. The completed flag keeps a retry from downloading again once a download has
        /// finished.
        /// </summary>
        private void StartBrowserDownloadProcess()
        {
            if (!IsRunByScheduler)
            {
                // A browser is needed only when InstallerHelper finds neither of the browsers it
                // checks for.
                mIsDownloadAndInstallBrowser = !InstallerHelper.IsChromeOrFirefoxInstalledOnMachine();
            }
            InstallerLog.WriteToLogFile("mIsDownloadAndInstallBrowser : " + mIsDownloadAndInstallBrowser + " mIsDownloadingAnyFileCompleted : " +
                mIsDownloadingAnyFileCompleted, string.Empty);
            if (!mIsDownloadingAnyFileCompleted && mIsDownloadAndInstallBrowser)
            {
                StartDownloadAnyFileProcess();
            }
        }

        /// <summary>
        /// Posts the browser screen, then blocks the calling thread and polls once per second for
        /// the browser download. It gives up after 15 × 60 = 900 polls (15 minutes) and then goes
        /// to completion without installing.
        /// </summary>
        private void ShowDownloadAndInstallBrowser()
        {
            InstallerLog.WriteToLogFile("ShowDownloadAndInstallBrowser() => In", string.Empty);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new Action(() =>
                   {
                       try
                       {
                           ShowPanel(InstallationStatus.DOWNLOADING_INSTALLING_BROWSER);
                       }
                       catch (Exception ex)
                       {
                           InstallerLog.WriteToLogFile("ShowDownloadAndInstallBrowser(). " + ex, string.Empty);
                       }
                   }));
            InstallerLog.WriteToLogFile("ShowDownloadAndInstallBrowser() => Waiting for download brower to complete", string.Empty);
            int currentCounter = 0;
            bool isSkipped = true;
            while (!mIsDownloadingAnyFileCompleted)
            {
                Thread.Sleep(1000);
                currentCounter++;
                if (currentCounter >= 15 * 60)
                {
                    InstallerLog.WriteToLogFile("ShowDownloadAndInstallBrowser() => Timeout for downloading browser", string.Empty);
                    isSkipped = false;
                    break;
                }
            }

            InstallerLog.WriteToLogFile("ShowDownloadAndInstallBrowser() => download brower completed", string.Empty);
            // isSkipped stays true unless the timeout hit. An empty path means the download
            // failed, so only a finished, successful download leads to the browser install.
            if (isSkipped && !string.IsNullOrEmpty(mDownloadedAnyFilePath))
            {
                StartBrowserInstallationProcess();
            }
            else
            {
                ShowInstallCompleted();
            }
        }

        /// <summary>
        /// Starts the browser installer download asynchronously. An existing file at the default
        /// path makes it pick an alternate name. An empty URL or path marks the download finished
        /// with an error, so the polling loop ends at its next check.
        /// </summary>
        private void StartDownloadAnyFileProcess()
        {
            if (File.Exists(mChromeInstallerPathInTempFolder))
            {
                mChromeInstallerPathInTempFolder = InstallerHelper.GetDestinationFileFolderName(mChromeInstallerPathInTempFolder, true);
            }
            string strFilePath = mChromeInstallerPathInTempFolder;
            string strUrl = InstallerService.GetInstallerUrlsAsPerMode(true);

            InstallerLog.WriteToLogFile("StartDownloadAnyFileProcess() => URL : " + strUrl + " filePath : " + strFilePath, string.Empty);
            if (string.IsNullOrEmpty(strUrl) || string.IsNullOrEmpty(strFilePath))
            {
                mIsDownloadingAnyFileCompleted = true;
                mIsErrorInDownloadingAnyFile = true;
                return;
            }
            // A fresh client each time. The completion handler unhooks and disposes whichever
            // instance the field then holds.
            mWebClientForDownloadingAnyFile = new System.Net.WebClient();
            mWebClientForDownloadingAnyFile.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(DownloadAnyFileProgressChanged);
            mWebClientForDownloadingAnyFile.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadAnyFileCompleted);
            mWebClientForDownloadingAnyFile.DownloadFileAsync(new Uri(strUrl), strFilePath);
        }

        /// <summary>
        /// Handles the end of the browser download; a cancelled download counts as an error. On
        /// success it records the file and the silent-install arguments for InstallBrowserTask. On
        /// failure it clears both, so ShowDownloadAndInstallBrowser skips the install.
        /// </summary>
        void DownloadAnyFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            InstallerLog.WriteToLogFile("DownloadAnyFileCompleted() => In", string.Empty);
            mIsDownloadingAnyFileCompleted = true;
            if (mWebClientForDownloadingAnyFile != null)
            {
                mWebClientForDownloadingAnyFile.DownloadFileCompleted -= DownloadAnyFileCompleted;
                mWebClientForDownloadingAnyFile.Dispose();
            }
            if (e.Error == null && !e.Cancelled)
            {
                mIsErrorInDownloadingAnyFile = false;
                mDownloadedAnyFilePath = mChromeInstallerPathInTempFolder;
                mDownloadedAnyFileArgs = "/silent /install";
                InstallerLog.WriteToLogFile("DownloadAnyFileCompleted() => Downloading succeed at : " + mDownloadedAnyFilePath, string.Empty);
            }
            else
            {
                mIsErrorInDownloadingAnyFile = true;
                mDownloadedAnyFilePath = string.Empty;
                mDownloadedAnyFileArgs = string.Empty;
                InstallerLog.WriteToLogFile("DownloadAnyFileCompleted() => Error in downloading", string.Empty);
            }
            InstallerLog.WriteToLogFile("DownloadAnyFileCompleted() => Out", string.Empty);
        }

        void DownloadAnyFileProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the browser worker thread, so the blocking install and the slideshow wait inside
        /// ShowInstallCompleted do not hold the UI thread.
        /// </summary>
        void InstallBrowserTask(object sender, DoWorkEventArgs e)
        {
            InstallerHelper.InstallBrowserTask(mDownloadedAnyFilePath, mDownloadedAnyFileArgs);
            ShowInstallCompleted();
        }

        /// <summary>
        /// Creates and starts the worker from the UI thread through a synchronous Invoke, so the
        /// caller returns only after the worker has started.
        /// </summary>
        private void StartBrowserInstallationProcess()
        {
            InstallerLog.WriteToLogFile("StartBrowserInstallationProcess() => In", string.Empty);
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    mBrowserInstallationWorker = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true,
                        WorkerReportsProgress = true
                    };
                    mBrowserInstallationWorker.DoWork += new DoWorkEventHandler(InstallBrowserTask);
                    mBrowserInstallationWorker.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("StartBrowserInstallationProcess(). Dispatcher issue : " + ex, string.Empty);
                }
            });
        }

        /// <summary>
        /// First step after Loaded. For manual runs it starts the local helper service and the
        /// certificate tasks, then it begins the download sequence.
        /// </summary>
        void StartMainProcess()
        {
            InstallerLog.WriteToLogFile("Method : StartMainProcess", string.Empty);
            StartSkipHelper();
            StartMsiDownloadTask();
        }

        /// <summary>
        /// Shows the downloading screen on the UI thread that called it, then runs the checks and
        /// the download on a pool thread; the continuation only disposes the finished task. Retry
        /// and Enter reach it again and rerun the whole sequence.
        /// </summary>
        private void StartMsiDownloadTask()
        {
            ShowPanel(InstallationStatus.DOWNLOADING_INPROGRESS);
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                DownloadMsiTask();
            }).ContinueWith((prevTask) =>
            {
                prevTask.Dispose();
            });
        }

        /// <summary>
        /// Background body of the download step. In order it checks disk space, starts the skip and
        /// slideshow timers, checks the installer and package versions, searches for a local
        /// package and starts the browser download. It then either installs or downloads. Each
        /// failing check shows its own screen and returns, and any exception shows the download
        /// error screen.
        /// </summary>
        private void DownloadMsiTask()
        {
            try
            {
                // Names the pool thread for the logs when it has none yet. A thread name can only
                // be set once, so the empty check and the catch keep this from failing.
                if (string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name))
                {
                    System.Threading.Thread.CurrentThread.Name = "DownloadMsi";
                }
            }
            catch { }

            try
            {
                InstallerLog.WriteToLogFile("Method : DownloadMsiTask", string.Empty);
                if (!InstallerHelper.IsDiskspaceAvailable())
                {
                    InstallerLog.WriteToLogFile("Low disk space error - ", string.Empty);
                    ShowLowDiskSpaceMessage();
                    ShowDownloadError();
                    return;
                }
                // Reports the downloading phase; the skip timer and failed version checks report
                // Skip through the same call.
                InstallerHelper.UpdateProgressString(InstallerStatus.Downloading);
                // The skip timer is kept across retries with its counter reset, and the slideshow
                // timer is created only once. A retry therefore does not restart the slideshow
                // cycle.
                CreateSkipTimer();
                CreateSlideShowTimer();
                // Reset so a missing-file result from an earlier attempt does not carry into this
                // one.
                mIsMsiFileFound = true;

                InstallerService installerService = new InstallerService();
                bool isProceedFurther = true;

                CheckInstallerVersion(installerService, ref isProceedFurther);
                if (!isProceedFurther)
                {
                    return;
                }

                CheckMsiVersion(installerService, ref isProceedFurther);
                if (!isProceedFurther)
                {
                    return;
                }

                // Removes an old progress file so its percentage is not read during the coming
                // install.
                InstallerHelper.DeleteFile(mInstallerProgressFilePath);
                bool isMsiFileAvailable = IsMsiFileAvailableNew(ref isProceedFurther);
                if (!isProceedFurther)
                {
                    return;
                }

                // The browser download starts only after both version checks pass, and it runs
                // alongside the package download or install.
                StartBrowserDownloadProcess();
                // A usable local package skips the download. When the terms screen would be shown,
                // the code first waits up to 30 s for credentials, then goes to the terms screen
                // or straight to installation.
                if (isMsiFileAvailable)
                {
                    WaitToReceiveGetTelritorInfo();
                    ShowPanelBeginInvokeAndStartInstallation();
                    return;
                }

                // The default file failed the hash checks, so it is removed. If something still
                // exists at that path, as a file or folder, the download goes to an alternate
                // path.
                InstallerHelper.DeleteFile(mMsiFileFinal);
                if (File.Exists(mMsiFileFinal) || Directory.Exists(mMsiFileFinal))
                {
                    mMsiFileFinal = InstallerHelper.GetDestinationFileFolderName(mMsiFileFinal, false);
                }

                // The timer and the WebClient are started on the UI thread. WebClient raises its
                // progress and completion events on the context that started the download, so
                // those handlers can update controls directly.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        StartMsiDownloadProgressTimer();
                        StartMsiDownloadProcess();
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("Download(). Dispatcher issue : " + ex, string.Empty);
                    }

                }));
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DownloadMsiTask(). " + ex, string.Empty);
                ShowDownloadError();
            }
        }

        /// <summary>
        /// Fetches package info and applies CheckForUpdateOrFirstInstall, unless a scheduled run
        /// has already fallen back to a local file. A missing URL shows the download error. A false
        /// check reports Skip and stops, since that check has already moved to its own screen.
        /// </summary>
        void CheckMsiVersion(InstallerService installerService, ref bool isProceedFurther)
        {
            if (IsDontCheckVersion == false)
            {
                mLatestMsiInfo = installerService.DownloadAppAPICall(InstallerHelper.WB_PACKAGE_CODE);
                if (mLatestMsiInfo == null || string.IsNullOrEmpty(mLatestMsiInfo.Url))
                {
                    InstallerLog.WriteToLogFile("MSI url is null or empty", string.Empty);
                    ShowDownloadError();
                    isProceedFurther = false;
                    return;
                }

                if (!CheckForUpdateOrFirstInstall())
                {
                    InstallerLog.WriteToLogFile("CheckMsiVersion : InstallerStatus set to Skip", string.Empty);
                    InstallerHelper.UpdateProgressString(InstallerStatus.Skip);
                    isProceedFurther = false;
                    return;
                }

                InstallerLog.WriteToLogFile("Package Hash : " + mLatestMsiInfo.Hash + " Version : " + mLatestMsiInfo.PackageVersion + " Size : " + mLatestMsiInfo.Size, string.Empty);
                InstallerLog.WriteToLogFile("packageInfo.Url : " + mLatestMsiInfo.Url, string.Empty);
                // The URL is rewritten by InstallerService.GetUpdateUrlAsPerWhereIs before
                // StartMsiDownloadProcess uses it.
                mLatestMsiInfo.Url = InstallerService.GetUpdateUrlAsPerWhereIs(mLatestMsiInfo.Url);
                InstallerLog.WriteToLogFile("Updated packageInfo.Url : " + mLatestMsiInfo.Url, string.Empty);
            }
        }

        /// <summary>
        /// When checks are on, fetches the installer info and compares it with the running
        /// installer's version. A scheduled run that gets no info switches to local mode and looks
        /// for a package matching MsiFileHashFromArgs instead of stopping.
        /// </summary>
        void CheckInstallerVersion(InstallerService installerService, ref bool isProceedFurther)
        {
            mIsCheckInstallerVersion = InstallerHelper.IsCheckInstallerVersion();
            if (mIsCheckInstallerVersion == 1)
            {
                mLatestInstallerInfo = installerService.DownloadAppAPICall(InstallerHelper.WB_INSTALL_CODE);
                if (mLatestInstallerInfo == null || string.IsNullOrEmpty(mLatestInstallerInfo.Url))
                {
                    if (IsRunByScheduler)
                    {
                        IsDontCheckVersion = true;
                        mMsiFileFinal = InstallerHelper.GetMatchingHashFile(MsiFileHashFromArgs);
                        InstallerLog.WriteToLogFile("Installer url is null or empty, Using msiFilePathInTempFolder : " + mMsiFileFinal, string.Empty);
                    }
                    else
                    {
                        InstallerLog.WriteToLogFile("Installer url is null or empty", string.Empty);
                        ShowDownloadError();
                        isProceedFurther = false;
                        return;
                    }
                }

                if (IsDontCheckVersion == false)
                {
                    Version currentAssemblyVersion = Assembly.GetEntryAssembly().GetName().Version;
                    string version = currentAssemblyVersion.ToString();
                    int indexOfDot = version.IndexOf('.');
                    string local_version = version.Substring(indexOfDot + 1);
                    InstallerLog.WriteToLogFile("Local Installer version : " + local_version, string.Empty);
                    InstallerLog.WriteToLogFile("Server Installer version : " + mLatestInstallerInfo.PackageVersion, string.Empty);
                    // Any difference, older or newer, makes ShowMessage tell the user to get the
                    // latest installer, and the process then ends.
                    if (local_version != mLatestInstallerInfo.PackageVersion)
                    {
                        InstallerLog.WriteToLogFile("Please use latest installer : " + mLatestInstallerInfo.PackageVersion, string.Empty);
                        ShowMessage("Latest version of installer is available. Please download latest installer and then try again.",
                            "Closing installer", WBDialogType.OK, WBDialogImageType.Information, true);
                        isProceedFurther = false;
                    }
                }
            }
        }

        /// <summary>
        /// A developer package path from InstallerHelper.GetDeveloperMsi takes priority. If the
        /// file exists it is used as is, with no hash check. If the path is named but the file is
        /// missing, the process ends with a message. Without a developer path the regular local
        /// search runs.
        /// </summary>
        bool IsMsiFileAvailableNew(ref bool isProceedFurther)
        {
            bool isMsiFileAvailable = false;
            string strDeveloperMsiFile = InstallerHelper.GetDeveloperMsi();
            if (!string.IsNullOrEmpty(strDeveloperMsiFile))
            {
                if (File.Exists(strDeveloperMsiFile))
                {
                    mMsiFileFinal = strDeveloperMsiFile;
                    InstallerLog.WriteToLogFile("Specific developer msi file : " + strDeveloperMsiFile + " exists.", string.Empty);
                    isMsiFileAvailable = true;
                }
                else
                {
                    InstallerLog.WriteToLogFile("Specific developer msi file : " + strDeveloperMsiFile + " does not exists.", string.Empty);
                    ShowMessage("Could not find downloaded package. Please download the package again.", "Download package again", WBDialogType.OK, WBDialogImageType.Information, true);
                    isProceedFurther = false;
                }
            }
            else
            {
                isMsiFileAvailable = IsMsiFileAvailable();
            }
            return isMsiFileAvailable;
        }

        /// <summary>
        /// Starts the asynchronous package download into mMsiFileFinal. The byte counters are
        /// zeroed, so the first stall tick compares against zero bytes received.
        /// </summary>
        void StartMsiDownloadProcess()
        {
            mMsiDownloaderWebClient = new System.Net.WebClient();
            mMsiDownloaderWebClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(MsiDownloadProgressChanged);
            mMsiDownloaderWebClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(MsiDownloadProgressChanged);
            mMsiDownloaderWebClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(MsiDownloadFileCompleted);
            mMsiDownloaderWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(MsiDownloadFileCompleted);
            mMsiLastReceivedByteCount = 0;
            mMsiCurrentReceivedByteCount = 0;
            mMsiDownloaderWebClient.DownloadFileAsync(new Uri(mLatestMsiInfo.Url), mMsiFileFinal);
            InstallerLog.WriteToLogFile("Starting Download for : " + mMsiFileFinal + " Time : " + DateTime.Now, string.Empty);
            // The start time is taken after the call returns. MsiDownloadFileCompleted uses it to
            // keep the terms screen from appearing sooner than 30 s after the download began.
            mMsiDownloadStartTime = System.DateTime.Now;
        }

        /// <summary>
        /// Searches for a package already on disk: first the current target path by hash, then
        /// same-size files beside it, then each user folder's temp copy. Scheduled runs in local
        /// mode return true without checking.
        /// </summary>
        bool IsMsiFileAvailable()
        {
            bool isMsiFileAvailable = false;
            if (IsDontCheckVersion)
            {
                return true;
            }

            if (InstallerHelper.ValidateHashOfFile(mMsiFileFinal, mLatestMsiInfo.Hash))
            {
                InstallerLog.WriteToLogFile("Hash matched for required msi file : " + mMsiFileFinal, string.Empty);
                isMsiFileAvailable = true;
            }
            else
            {
                isMsiFileAvailable = IsMsiFileAvailableInProgramData();
            }
            if (!isMsiFileAvailable)
            {
                isMsiFileAvailable = IsMsiFileAvailableInUserAppData();
            }
            return isMsiFileAvailable;
        }

        /// <summary>
        /// Looks in each user folder's temp subfolder for a package with the expected hash and
        /// stops at the first match. A match is copied into the shared folder, under an alternate
        /// name when the target exists; if the copy fails the file is used where it is.
        /// </summary>
        bool IsMsiFileAvailableInUserAppData()
        {
            bool isMsiFileAvailable = false;
            List<string> userTelritorDirs = InstallerHelper.GetUsersTelritorDirectoryList();
            foreach (string dir in userTelritorDirs)
            {
                // The candidate is the user directory plus temp and the fixed package name.
                string msiFilePathInTempFolder = Path.Combine(dir, "temp", "wbsetup.msi");
                if (InstallerHelper.ValidateHashOfFile(msiFilePathInTempFolder, mLatestMsiInfo.Hash))
                {
                    string strTargetFile = mMsiFileFinal;
                    if (File.Exists(mMsiFileFinal))
                    {
                        strTargetFile = InstallerHelper.GetDestinationFileFolderName(mMsiFileFinal, false);
                    }
                    bool successCopy = InstallerHelper.CopyFile(msiFilePathInTempFolder, strTargetFile);
                    if (successCopy)
                    {
                        mMsiFileFinal = strTargetFile;
                        InstallerLog.WriteToLogFile("Hash matched for required msi file in temp folder " + strTargetFile + " Copy Successed at " + mMsiFileFinal, string.Empty);
                        isMsiFileAvailable = true;
                        break;
                    }
                    else
                    {
                        mMsiFileFinal = msiFilePathInTempFolder;
                        InstallerLog.WriteToLogFile("Hash matched for required msi file in temp folder " + mMsiFileFinal + " Copy not Successed.", string.Empty);
                        isMsiFileAvailable = true;
                        break;
                    }
                }
                else
                {
                    // A file there with a wrong hash is deleted, and the loop moves on to the next
                    // user folder.
                    InstallerHelper.DeleteFile2(msiFilePathInTempFolder);
                }
            }
            return isMsiFileAvailable;
        }

        /// <summary>
        /// Scans the folder of mMsiFileFinal for files whose length equals the expected size and
        /// takes the first one whose hash matches. Same-size files with a wrong hash are deleted,
        /// and other files are left alone. A missing folder makes GetFiles throw, which
        /// DownloadMsiTask's catch turns into the download error screen.
        /// </summary>
        bool IsMsiFileAvailableInProgramData()
        {
            bool isMsiFileAvailable = false;

            List<string> files = new DirectoryInfo(Path.GetDirectoryName(mMsiFileFinal))
                .GetFiles().Where(x => x.Length == mLatestMsiInfo.Size).Select(x => x.FullName).ToList();

            foreach (string file in files)
            {
                if (InstallerHelper.ValidateHashOfFile(file, mLatestMsiInfo.Hash))
                {
                    mMsiFileFinal = file;
                    InstallerLog.WriteToLogFile("Hash matched for required msi file in program data folder " + mMsiFileFinal, string.Empty);
                    isMsiFileAvailable = true;
                    break;
                }
                else
                {
                    InstallerHelper.DeleteFile2(file);
                }
            }
            return isMsiFileAvailable;
        }

        /// <summary>
        /// Runs on the UI thread, the context the download was started from. Each progress event
        /// resets the skip counter, so a download that keeps receiving data does not reach the skip
        /// threshold.
        /// </summary>
        void MsiDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            try
            {
                ResetSkipCounter();
                mMsiCurrentReceivedByteCount = e.BytesReceived;
                // The 1.0 factor forces floating-point division: 5,242,880 of 20,971,520 bytes
                // gives 25.
                double percentage = (mMsiCurrentReceivedByteCount / (mLatestMsiInfo.Size * 1.0)) * 100;
                this.DownloadingProgressBar.Value = percentage;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("MsiDownloadProgressChanged(). " + ex, string.Empty);
            }
        }

        /// <summary>
        /// Handles the end of the package download, including a cancel from the stall timer.
        /// Success needs both no error and a matching hash, so a partial or different file leads to
        /// the download error screen.
        /// </summary>
        void MsiDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (mMsiDownloaderWebClient != null)
                {
                    mMsiDownloaderWebClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(MsiDownloadProgressChanged);
                    mMsiDownloaderWebClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(MsiDownloadFileCompleted);
                    mMsiDownloaderWebClient.Dispose();
                }
                if (e.Error == null && InstallerHelper.ValidateHashOfFile(mMsiFileFinal, mLatestMsiInfo.Hash))
                {
                    StopMsiDownloadProgressTimer();

                    bool isShowInstallScreen = IsShowInstallScreenFun();
                    int remainingMilliSec = 0;
                    try
                    {
                        // Time left of a 30 s minimum since the download began. A 12,000 ms
                        // download leaves 18,000 ms to wait; a download longer than 30 s gives a
                        // negative value and no wait.
                        remainingMilliSec = (int)(30000 - System.DateTime.Now.Subtract(mMsiDownloadStartTime).TotalMilliseconds);
                    }
                    catch { }
                    // The wait runs on a pool task, so the UI stays responsive. It may end early
                    // when credentials arrive, then continues through
                    // ShowPanelBeginInvokeAndStartInstallation.
                    if (isShowInstallScreen && remainingMilliSec > 0)
                    {
                        InstallerLog.WriteToLogFile("Download Wait time (in ms) : " + remainingMilliSec, string.Empty);
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            WaitCheckAndShowScreen(remainingMilliSec);
                        }).ContinueWith((prevTask) =>
                        {
                            prevTask.Dispose();
                        });
                        return;
                    }
                    // With no time left, the choice between the terms screen and installation is
                    // made right away on the UI thread.
                    if (isShowInstallScreen)
                    {
                        ShowPanel(InstallationStatus.INSTALL);
                    }
                    else
                    {
                        // Without the terms screen, installation starts from the UI thread; the
                        // version check inside StartMsiInstallationTask runs there too.
                        ShowPanel(InstallationStatus.INSTALLATION_INPROGRESS);
                        StartMsiInstallationTask();
                    }
                }
                else
                {
                    if (e.Error != null)
                    {
                        InstallerLog.WriteToLogFile("Download error : MsiDownloadFileCompleted. Error : " + e.Error, string.Empty);
                        // The HTTP status is only logged; every failure here leads to the same
                        // retry screen.
                        System.Net.HttpStatusCode httpStatusCode = InstallerHelper.GetHttpStatusCode(e.Error);
                        InstallerLog.WriteToLogFile("Download error : MsiDownloadFileCompleted. httpStatusCode : " + httpStatusCode, string.Empty);
                    }
                    ShowDownloadError();
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Download error : MsiDownloadFileCompleted(object sender, AsyncCompletedEventArgs e).   " + ex, string.Empty);
                ShowDownloadError();
            }
        }

        /// <summary>
        /// Shared error path for download problems, and scheduled runs end the process here.
        /// Otherwise the skip counter is set to its threshold and the error screen is posted.
        /// isMsiFileFound false adds a dialog asking for a fresh download; only RunWorkerCompleted
        /// passes false.
        /// </summary>
        void ShowDownloadError(bool isMsiFileFound = true)
        {
            StopMsiDownloadProgressTimer();
            if (IsRunByScheduler)
            {
                Environment.Exit(0);
                return;
            }
            SetSkipCounterToMax();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    try
                    {
                        ShowPanel(InstallationStatus.DOWNLOADING_ERROR);
                        if (!isMsiFileFound)
                        {
                            WBDialogs.Show(this, "Could not find downloaded package. Please download the package again.",
                                "Download package again", WBDialogType.OK, WBDialogImageType.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("ShowDownloadError(). Dispatcher issue : " + ex, string.Empty);
                    }
                }));
        }

        /// <summary>
        /// Fires every 30 s on a pool thread until StopMsiDownloadProgressTimer stops it on success
        /// or in ShowDownloadError.
        /// </summary>
        void StartMsiDownloadProgressTimer()
        {
            mMsiDownloadProgressTimer = new System.Timers.Timer();
            mMsiDownloadProgressTimer.Interval = 30000;
            mMsiDownloadProgressTimer.Elapsed += new System.Timers.ElapsedEventHandler(MsiDownloadProgressTimer_Elapsed);
            mMsiDownloadProgressTimer.Start();
        }

        /// <summary>
        /// A tick that sees the same count as the previous tick means 30 s without data, for
        /// example 4,000,000 bytes at both the 60 s and 90 s ticks. Since the first comparison is
        /// against zero, no data in the first 30 s also counts. The error screen is posted first,
        /// then the download is cancelled.
        /// </summary>
        void MsiDownloadProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (mMsiLastReceivedByteCount == mMsiCurrentReceivedByteCount)
            {
                InstallerLog.WriteToLogFile("Download error : MsiDownloadProgressTimer_Elapsed", string.Empty);
                ShowDownloadError();
                mMsiDownloaderWebClient.CancelAsync();
                return;
            }
            InstallerLog.WriteToLogFile("mLastReceivedByteCount : " + mMsiLastReceivedByteCount +
                " mCurrentReceivedByteCount : " + mMsiCurrentReceivedByteCount + " Time : " + DateTime.Now, string.Empty);
            mMsiLastReceivedByteCount = mMsiCurrentReceivedByteCount;
        }

        /// <summary>
        /// The null check and the reset to null let this run more than once, from both the success
        /// and the error paths.
        /// </summary>
        void StopMsiDownloadProgressTimer()
        {
            if (mMsiDownloadProgressTimer != null)
            {
                mMsiDownloadProgressTimer.Stop();
                mMsiDownloadProgressTimer.Dispose();
                mMsiDownloadProgressTimer = null;
            }
        }

        /// <summary>
        /// Runs on a pool task. It asks the running app to close through InstallerHelper, kills it
        /// if that request failed, then checks once per second for up to
        /// mMaxWaitTimeForExitingTelritorInSeconds. If the app is still running, a final kill is
        /// tried, and only a failed kill shows the install error; otherwise installation starts.
        /// </summary>
        void WaitForApplicationToCloseAndThenStartInstallation()
        {
            try
            {
                if (string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name))
                {
                    System.Threading.Thread.CurrentThread.Name = "WaitForApplicationToCloseAndThenStartInstallation";
                }
            }
            catch { }
            // The in-progress screen is applied before the close request, so Close is disabled
            // while the app is asked to exit.
            ShowPanelInvoke(InstallationStatus.INSTALLATION_INPROGRESS);
            string nancyPort = string.Empty;
            // nancyPort is filled by this call and reused by the running checks below.
            string result = InstallerHelper.SendCloseApplicationCommandToNancy(ref nancyPort);
            if (result == "Failed")
            {
                bool isKillCompleted = InstallerHelper.KillApp();
                InstallerLog.WriteToLogFile("WaitForApplicationToCloseAndThenStartInstallation() KillApp :  " + isKillCompleted, string.Empty);
            }
            else
            {
                // When the request did not fail, the waiting screen is shown; it enables Close
                // again and says the exit can take up to five minutes.
                ShowPanelInvoke(InstallationStatus.INSTALL_WAITING);
            }

            bool isTelritorClosed = false;
            // One check per second, so 300 checks bound the wait to about five minutes plus the
            // time each check takes.
            for (int current = 0; current < mMaxWaitTimeForExitingTelritorInSeconds; current++)
            {
                bool status = InstallerHelper.IsTelritorAppRunning(nancyPort);
                if (!status)
                {
                    isTelritorClosed = true;
                    break;
                }
                Thread.Sleep(1000);
            }
            if (!isTelritorClosed) { isTelritorClosed = InstallerHelper.KillApp(); }
            if (!isTelritorClosed)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ShowInstallError("Could not exit Telritor. Please manually exit it and then try again.");
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("WaitForApplicationToCloseAndThenStartInstallation(). Dispatcher issue 3 : " + ex, string.Empty);
                    }
                });
            }
            else
            {
                StartMsiInstallationProcess();
            }
        }

        /// <summary>
        /// Builds the progress timer, which InstallMsiTask starts later. It then builds and starts
        /// the worker on the UI thread, so RunWorkerCompleted runs on that thread too. OnClosing
        /// blocks closing while this worker is busy.
        /// </summary>
        private void StartMsiInstallationProcess()
        {
            CreateMsiInstallProgressTimer();
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ShowPanel(InstallationStatus.INSTALLATION_INPROGRESS);
                    mMsiInstallationWorker = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true,
                        WorkerReportsProgress = true
                    };
                    mMsiInstallationWorker.DoWork += new DoWorkEventHandler(InstallMsiTask);
                    mMsiInstallationWorker.ProgressChanged += new ProgressChangedEventHandler(MsiInstallationWorker_ProgressChanged);
                    mMsiInstallationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MsiInstallationWorker_RunWorkerCompleted);
                    mMsiInstallationWorker.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("StartMsiInstallationProcess(). Dispatcher issue : " + ex, string.Empty);
                }
            });

        }

        /// <summary>
        /// Common entry for installation from Next, Retry, Enter and the automatic path. Unless in
        /// local mode, the version check runs again here, which also recomputes the first-install
        /// flag; a false result reports Skip. The wait for the app to exit then runs on a pool
        /// task.
        /// </summary>
        void StartMsiInstallationTask()
        {
            try
            {
                ResetSkipCounter();
                if (!IsDontCheckVersion && !CheckForUpdateOrFirstInstall())
                {
                    InstallerLog.WriteToLogFile("StartMsiInstallationTask : InstallerStatus set to Skip", string.Empty);
                    InstallerHelper.UpdateProgressString(InstallerStatus.Skip);
                    return;
                }
                // Reports the installing phase before the wait for the app to exit begins.
                InstallerHelper.UpdateProgressString(InstallerStatus.Installing);
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    WaitForApplicationToCloseAndThenStartInstallation();
                }).ContinueWith((prevTask) =>
                {
                    prevTask.Dispose();
                });
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("StartMsiInstallationTask(). " + ex, string.Empty);
                ShowInstallError("");
            }
        }

        /// <summary>
        /// Handles only the missing-package case from InstallMsiTask. It shows the download error
        /// with a dialog, then restores the flag for the next attempt.
        /// </summary>
        void MsiInstallationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!mIsMsiFileFound)
            {
                ShowDownloadError(mIsMsiFileFound);
                mIsMsiFileFound = true;
            }
        }

        void MsiInstallationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Worker body for the package run. It checks disk space and the file, reads the option
        /// checkboxes, and runs the package while the progress timer polls. It then branches on the
        /// result code: 0 completes, 1603 fails, 1638 is logged as already up to date, 3010 or a
        /// pending restart completes with a restart offer, and any other code fails.
        /// </summary>
        void InstallMsiTask(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!InstallerHelper.IsDiskspaceAvailable())
                {
                    ShowLowDiskSpaceMessage();
                    ShowInstallError("");
                    InstallerLog.WriteToLogFile("InstallMsiTask(). Low disk space..", string.Empty);
                    return;
                }
                if (!File.Exists(mMsiFileFinal))
                {
                    InstallerLog.WriteToLogFile("InstallMsiTask().  Package file does not exist. : " + mMsiFileFinal, string.Empty);
                    // No screen is shown here; RunWorkerCompleted reads the flag and shows the
                    // error with a dialog.
                    mIsMsiFileFound = false;
                    return;
                }
                InstallerHelper.UnpinFromWindows7();
                bool? isHomePage = false;
                bool? isStartupDesktopApp = false;
                bool? isStartupTelritorWeb = false;
                bool? isAutoImportMailContact = false;

                // The checkbox states are read through the dispatcher, because this runs on the
                // worker thread.
                GetConfigFlags(ref isHomePage, ref isStartupDesktopApp, ref isStartupTelritorWeb, ref isAutoImportMailContact);

                // Polling starts just before the package run and stops right after it returns.
                StartMsiInstallProgressTimer();

                // Only when a version was already registered,
                // InstallerHelper.UnregisterShellAndRestartExp runs before the package.
                if (!mIsInstallMsiFirstTime)
                {
                    InstallerHelper.UnregisterShellAndRestartExp();
                }

                // Blocks until the package run returns its result code. The option flags,
                // first-install state, contacts value and terms flag are passed in.
                int installResult = InstallerHelper.ExecuteMsi(mMsiFileFinal, isHomePage, isStartupDesktopApp, isStartupTelritorWeb, isAutoImportMailContact, mIsInstallMsiFirstTime, mIsSeeMyContactsInTelritor, IsShownTermsAndConditionScreen);
                StopMsiInstallProgressTimer();
                InstallerHelper.DeleteFile(mInstallerProgressFilePath);

                // Waits 3 s, then calls KillExplorer, whose result says whether a restart is
                // required. A true result sends any unmatched code below to the restart-required
                // completion.
                Thread.Sleep(3000);
                mIsRebootRequired = InstallerHelper.KillExplorer();
                // Success is handled on this worker thread, so the browser wait and the slideshow
                // wait inside the called methods block only the worker.
                if (installResult == 0)
                {
                    if (mIsDownloadAndInstallBrowser && !mIsErrorInDownloadingAnyFile)
                    {
                        ShowDownloadAndInstallBrowser();
                    }
                    else
                    {
                        ShowInstallCompleted();
                    }
                }
                else if (installResult == 1603)
                {
                    // Posted to the UI thread; ShowInstallError posts once more, so the error
                    // screen appears after two dispatcher passes.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            try
                            {
                                ShowInstallError("");
                                InstallerLog.WriteToLogFile("InstallMsiTask(). Error occurred while installing Telritor Desktop App.", string.Empty);
                            }
                            catch (Exception ex)
                            {
                                InstallerLog.WriteToLogFile("InstallMsiTask(). Dispatcher issue : " + ex, string.Empty);
                            }
                        }));
                }
                else if (installResult == 1638)
                {
                    // Waits here: on the UI thread the wait would block the slide show that ends it.
                    WaitForSlideShowCompletion();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                       new Action(() =>
                       {
                           try
                           {
                               if (mIsDownloadAndInstallBrowser && !mIsErrorInDownloadingAnyFile)
                               {
                                   ShowDownloadAndInstallBrowser();
                               }
                               else
                               {
                                   ShowInstallCompleted();
                               }
                               InstallerLog.WriteToLogFile("InstallMsiTask(). Telritor Desktop App was already installed and up-to-date. Please uninstall previous version and then try again.", string.Empty);
                           }
                           catch (Exception ex)
                           {
                               InstallerLog.WriteToLogFile("InstallMsiTask(). Dispatcher issue : " + ex, string.Empty);
                           }
                       }));
                }
                else if (installResult == 3010 || mIsRebootRequired)
                {
                    // Set explicitly for the 3010 code, so the completion screen offers Reboot and
                    // the first-install launch is held. This branch is also taken for other codes
                    // when KillExplorer already reported a restart.
                    mIsRebootRequired = true;
                    // Once this wait ends, the posted ShowInstallCompleted finds the slideshow
                    // finished and does not block the UI thread.
                    WaitForSlideShowCompletion();
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            try
                            {
                                if (mIsDownloadAndInstallBrowser && !mIsErrorInDownloadingAnyFile)
                                {
                                    ShowDownloadAndInstallBrowser();
                                }
                                else
                                {
                                    ShowInstallCompleted();
                                }
                                InstallerLog.WriteToLogFile("InstallMsiTask(). Telritor Desktop App was installed. Please restart your system.", string.Empty);
                            }
                            catch (Exception ex)
                            {
                                InstallerLog.WriteToLogFile("InstallMsiTask(). Dispatcher issue : " + ex, string.Empty);
                            }
                        }));
                }
                else
                {
                    // Any other code fails with the generic installation error text.
                    InstallerLog.WriteToLogFile("InstallMsiTask().  Msi retrun error." + installResult, string.Empty);
                    ShowInstallError("");
                }
            }
            catch (Exception ex)
            {
                // On an exception the timer and progress file are cleaned up as after a normal
                // run. A restart check then decides whether the error screen shows a Reboot
                // button.
                InstallerLog.WriteToLogFile("InstallMsiTask() Failed. " + ex, string.Empty);
                StopMsiInstallProgressTimer();
                InstallerHelper.DeleteFile(mInstallerProgressFilePath);
                mIsRebootRequired = InstallerHelper.KillExplorer();
                ShowInstallError("");
            }
        }

        /// <summary>
        /// Reads each option checkbox through its dispatcher and copies all four values out only
        /// after every read has succeeded. On an exception the caller keeps its false defaults.
        /// IsChecked is nullable, so an indeterminate box passes null.
        /// </summary>
        private void GetConfigFlags(ref bool? isHomePage1, ref bool? isStartupDesktopApp1, ref bool? isStartupTelritorWeb1, ref bool? isAutoImportMailContact1)
        {
            try
            {
                bool? isHomePage = false;
                bool? isStartupDesktopApp = false;
                bool? isStartupTelritorWeb = false;
                bool? isAutoImportMailContact = false;
                chkSetHomePage.Dispatcher.Invoke(new Action(() =>
                {
                    isHomePage = chkSetHomePage.IsChecked;
                }));
                chkStartupDesktopApp.Dispatcher.Invoke(new Action(() =>
                {
                    isStartupDesktopApp = chkStartupDesktopApp.IsChecked;
                }));
                chkStartupTelritorWeb.Dispatcher.Invoke(new Action(() =>
                {
                    isStartupTelritorWeb = chkStartupTelritorWeb.IsChecked;
                }));
                chkAutoImportMailContact.Dispatcher.Invoke(new Action(() =>
                {
                    isAutoImportMailContact = chkAutoImportMailContact.IsChecked;
                }));

                isHomePage1 = isHomePage;
                isStartupDesktopApp1 = isStartupDesktopApp;
                isStartupTelritorWeb1 = isStartupTelritorWeb;
                isAutoImportMailContact1 = isAutoImportMailContact;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetConfigFlags(). Dispatcher issue 1 : " + ex, string.Empty);
            }
        }

        /// <summary>
        /// Scheduled runs launch the app and end the process instead of showing an error. Otherwise
        /// it posts the error screen, with a Reboot button when a restart is pending and the
        /// generic text when the message is empty.
        /// </summary>
        private void ShowInstallError(string installationErrorMsg = "")
        {
            try
            {
                if (IsRunByScheduler)
                {
                    InstallerHelper.LaunchTelritorApp(true, "");
                    Environment.Exit(0);
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        if (mIsRebootRequired)
                        {
                            this.btnRebootInError.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.btnRebootInError.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (string.IsNullOrEmpty(installationErrorMsg))
                        {
                            this.txtInstallationErrorMsg.Text = WB_TXTBLK_ERROR_IN_INSTALLING;
                        }
                        else
                        {
                            this.txtInstallationErrorMsg.Text = installationErrorMsg;
                        }

                        ShowPanel(InstallationStatus.INSTALLATION_ERROR);
                        // Set after ShowPanel, which resets the counter, so the next skip tick
                        // reaches the threshold and reports Skip.
                        SetSkipCounterToMax();
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("ShowInstallError(). " + ex, string.Empty);
                    }
                }));
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("ShowInstallError(). " + ex, string.Empty);
            }
        }

        /// <summary>
        /// Holds the calling thread until one full slideshow cycle has passed. Then, on the UI
        /// thread, it shows the starting screen for a normal finish or the completed screen when a
        /// restart is pending, reports completion and starts the launch step.
        /// </summary>
        private void ShowInstallCompleted()
        {
            try
            {
                InstallerLog.WriteToLogFile("ShowInstallCompleted() => In", string.Empty);
                WaitForSlideShowCompletion();

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        if (!mIsRebootRequired && !IsRunByScheduler)
                        {
                            ShowPanel(InstallationStatus.STARTING_DESKTOPAPP);
                        }
                        else if (!IsRunByScheduler)
                        {
                            ShowPanel(InstallationStatus.INSTALLATION_COMPLETED);
                        }
                        // Completion is reported here and again at the end of the launch step when
                        // no launch has ended the process.
                        InstallerHelper.UpdateProgressString(InstallerStatus.Completed);
                        StartTelritorAsPerRequirement();
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("ShowInstallCompleted(). " + ex, string.Empty);
                    }
                }));
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("ShowInstallCompleted(). " + ex, string.Empty);
            }
        }

        /// <summary>
        /// Runs the launch step on a separate task, so its 6,600 ms pause does not block the UI
        /// thread.
        /// </summary>
        private void StartTelritorAsPerRequirement()
        {
            Task task = new Task(new Action(StartTelritorAsPerRequirementTaskHandler));
            task.Start();
        }

        /// <summary>
        /// For manual runs it removes the certificate, stops the helper service and pauses 6,600 ms
        /// before going to the UI thread. Launch precedence is credentials first, then an upgrade,
        /// then a first install with no pending restart, and a successful launch ends the process.
        /// Scheduled runs end the process regardless; otherwise the completed screen stays, for
        /// example after a first install that needs a restart.
        /// </summary>
        private void StartTelritorAsPerRequirementTaskHandler()
        {
            try
            {
                if (string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name))
                {
                    System.Threading.Thread.CurrentThread.Name = "StartTelritorAsPerRequirementTaskHandler";
                }
            }
            catch { }
            if (!IsRunByScheduler)
            {
                try
                {
                    InstallerHelper.UninstallSSL();
                    // mNancyHelper exists only after StartSkipHelper ran for a manual run. Errors
                    // from either call are ignored, so the launch step still continues.
                    mNancyHelper.NancyStop();
                }
                catch { }
                Thread.Sleep(6600);
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (mIsRebootRequired)
                    {
                        this.btnReboot.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.btnReboot.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // A final screen is decided at this point, so the slideshow timer is stopped
                    // and released.
                    StopSlideShowTimer();
                    if (!string.IsNullOrEmpty(mCredentialsForAutoLaunch))
                    {
                        if (InstallerHelper.LaunchTelritorApp(false, mCredentialsForAutoLaunch))
                        {
                            Environment.Exit(0);
                        }
                    }
                    else if (!mIsInstallMsiFirstTime)
                    {
                        if (InstallerHelper.LaunchTelritorApp(true, ""))
                        {
                            Environment.Exit(0);
                        }
                    }
                    else if (!mIsRebootRequired)
                    {
                        if (InstallerHelper.LaunchTelritorApp(false, ""))
                        {
                            Environment.Exit(0);
                        }
                    }
                    if (IsRunByScheduler)
                    {
                        Environment.Exit(0);
                    }
                    ShowPanel(InstallationStatus.INSTALLATION_COMPLETED);
                    InstallerHelper.UpdateProgressString(InstallerStatus.Completed);
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("StartAsPerRequirementTaskHandler(). " + ex, string.Empty);
                }
            }));
        }

        /// <summary>
        /// 100 ms polling interval. The timer is only built here and is started from InstallMsiTask
        /// after the checkboxes are read.
        /// </summary>
        void CreateMsiInstallProgressTimer()
        {
            InstallerLog.WriteToLogFile("CreateMsiInstallProgressTimer()", string.Empty);
            mMsiInstallProgressTimer = new System.Timers.Timer();
            mMsiInstallProgressTimer.Interval = 100;
            mMsiInstallProgressTimer.Elapsed += new System.Timers.ElapsedEventHandler(MsiInstallProgressTimer_Elapsed);
        }

        void StartMsiInstallProgressTimer()
        {
            if (mMsiInstallProgressTimer != null)
            {
                InstallerLog.WriteToLogFile("StartMsiInstallProgressTimer()", string.Empty);
                mMsiInstallProgressTimer.Start();
            }
        }

        void MsiInstallProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string strProgress = InstallerHelper.ReadFile(mInstallerProgressFilePath);
            if (string.IsNullOrEmpty(strProgress))
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    double percentage = Convert.ToDouble(strProgress);
                    // Only a changed value resets the skip counter. A run stuck at 40 % therefore
                    // reaches the 30-tick threshold and is reported as Skip.
                    if (mLastReceivedPercentage != percentage)
                    {
                        mLastReceivedPercentage = percentage;
                        ResetSkipCounter();
                    }
                    if (percentage >= 0 && percentage <= 100)
                    {
                        this.InstallingProgressBar.Value = percentage;
                        // Raises the allowed silent period as the install advances, while 0 %
                        // keeps 20 ticks.
                        UpdateMaxSkipCounter(percentage);
                    }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("MsiInstallProgressTimer_Elapsed(). " + ex, string.Empty);
                }
            });
        }

        void StopMsiInstallProgressTimer()
        {
            if (mMsiInstallProgressTimer != null)
            {
                mMsiInstallProgressTimer.Stop();
                mMsiInstallProgressTimer.Dispose();
                mMsiInstallProgressTimer = null;
            }
        }

        /// <summary>
        /// Created once per window and started at once; each tick moves the slideshow by one step.
        /// </summary>
        void CreateSlideShowTimer()
        {
            InstallerLog.WriteToLogFile("Method : CreateSlideShowTimer", string.Empty);
            if (mSlideShowTimer == null)
            {
                InstallerLog.WriteToLogFile("Method : CreateSlideShowTimer2", string.Empty);
                mSlideShowTimer = new System.Timers.Timer();
                mSlideShowTimer.Interval = 6600;
                mSlideShowTimer.Elapsed += new System.Timers.ElapsedEventHandler(SlideShowTimer_Elapsed);
                mSlideShowTimer.Start();
            }
        }

        /// <summary>
        /// Pauses the slideshow while the terms screen is up and resumes it on the next other
        /// screen. Only a previous pause restarts the timer, so ordinary screen changes leave it
        /// running.
        /// </summary>
        void UpdateSlideShowTimerStatus(InstallationStatus installStatus)
        {

            if (installStatus == InstallationStatus.INSTALL)
            {
                mIsPauseSlideShow = true;
                if (mSlideShowTimer != null)
                {
                    mSlideShowTimer.Stop();
                }
            }
            else
            {
                if (mIsPauseSlideShow)
                {
                    if (mSlideShowTimer != null)
                    {
                        mSlideShowTimer.Start();
                    }
                }
                mIsPauseSlideShow = false;
            }
        }

        /// <summary>
        /// Runs on a pool thread. The pause check drops ticks that arrive after the terms screen
        /// appears, and the image change is posted to the UI thread.
        /// </summary>
        void SlideShowTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (mIsPauseSlideShow)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // After slide 12, one tick only resets the counter and marks a completed
                    // cycle. From the first start that is the 12th tick, 12 × 6.6 s = 79.2 s;
                    // later cycles take 13 ticks because the counter restarts at 0.
                    if (mCurrentImageCounter >= 12)
                    {
                        mCurrentImageCounter = 0;
                        mIsSlideShowCompletedAtleastOnce = true;
                    }
                    else
                    {
                        mCurrentImageCounter++;
                        // Builds the resource path from the counter, for example
                        // /Resources/SlideShow-5.png, and shows it on both the downloading and
                        // installing screens.
                        string path = "/Resources/SlideShow-" + mCurrentImageCounter + ".png";
                        this.slideshowImageDownloading.Source = new BitmapImage(new Uri(path, UriKind.Relative));
                        this.slideshowImageInstalling.Source = new BitmapImage(new Uri(path, UriKind.Relative));
                    }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("SlideShowTimer_Elapsed(). Dispatcher issue 1 : " + ex, string.Empty);
                    // A failed image load restarts the sequence without marking a completed cycle.
                    mCurrentImageCounter = 0;
                }
            }));
        }

        /// <summary>
        /// Polls every 100 ms until one full slideshow cycle has been seen, except in scheduled
        /// runs. The tick that sets the flag is applied through the dispatcher, so this must not
        /// run on the UI thread.
        /// </summary>
        void WaitForSlideShowCompletion()
        {
            if (!mIsSlideShowCompletedAtleastOnce && !IsRunByScheduler)
            {
                while (true)
                {
                    if (mIsSlideShowCompletedAtleastOnce == true)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        void StopSlideShowTimer()
        {
            if (mSlideShowTimer != null)
            {
                mSlideShowTimer.Stop();
                mSlideShowTimer.Dispose();
                mSlideShowTimer = null;
            }
        }

        /// <summary>
        /// Manual runs only. It starts the local helper service (creating it once), raises the
        /// window, and starts the certificate install and browser certificate registration tasks.
        /// </summary>
        void StartSkipHelper()
        {
            if (!IsRunByScheduler)
            {
                InstallerLog.WriteToLogFile("StartSkipHelper : Manual Installation", string.Empty);
                if (mNancyHelper == null)
                {
                    mNancyHelper = new NancyHelper();
                }
                mNancyHelper.StartNancy();
                MakeScreenFront();
                InstallerHelper.InstallSslTask();
                InstallerHelper.RegisterCertExceptionInFirefoxTask();
            }
        }

        /// <summary>
        /// Each download attempt resets the counter; the timer is created on the first attempt and
        /// kept afterwards.
        /// </summary>
        void CreateSkipTimer()
        {
            InstallerLog.WriteToLogFile("Method : CreateSkipTimer", string.Empty);
            mSkipCounter = 0;
            if (mSkipTimer == null)
            {
                mSkipTimer = new System.Timers.Timer();
                mSkipTimer.Interval = 1000;
                mSkipTimer.Elapsed += new System.Timers.ElapsedEventHandler(SkipTimer_Elapsed);
                mSkipTimer.Start();
            }
            else
            {
                InstallerLog.WriteToLogFile("CreateSkipTimer : mSkipTimer already exists", string.Empty);
            }
        }

        /// <summary>
        /// Once the counter reaches the threshold, Skip is reported on every tick until something
        /// resets it. With the default threshold of 20, the first report comes 20 ticks after the
        /// last sign of progress.
        /// </summary>
        void SkipTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (mIsStopSkipCounter)
            {
                return;
            }
            mSkipCounter++;
            if (mSkipCounter >= mMaxSkipCounter)
            {
                InstallerHelper.UpdateProgressString(InstallerStatus.Skip);
            }
        }

        /// <summary>
        /// Before the terms screen is shown for a package already on disk, waits up to 30 s in 5 s
        /// steps for credentials, and leaves early once IsShowInstallScreenFun turns false. From
        /// 30,000 ms the loop sleeps five times 5,000 ms; the sixth pass sleeps the last 5,000 ms
        /// and stops, 30 s in all. The skip counter is paused meanwhile.
        /// </summary>
        void WaitToReceiveGetTelritorInfo()
        {
            bool isShowInstallScreen = IsShowInstallScreenFun();
            if (isShowInstallScreen)
            {
                int allowedWaitTimeInMilliSec = 30000;
                mIsStopSkipCounter = true;
                while (isShowInstallScreen)
                {
                    if (allowedWaitTimeInMilliSec > 5000)
                    {
                        System.Threading.Thread.Sleep(5000);
                        allowedWaitTimeInMilliSec = allowedWaitTimeInMilliSec - 5000;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(allowedWaitTimeInMilliSec);
                        break;
                    }
                    isShowInstallScreen = IsShowInstallScreenFun();
                }
                mIsStopSkipCounter = false;
            }
        }

        /// <summary>
        /// Called wherever progress shows: screen changes, download data, install percentage
        /// changes and the start of installation.
        /// </summary>
        void ResetSkipCounter()
        {
            mSkipCounter = 0;
        }

        /// <summary>
        /// The threshold grows with install progress: 0 % gives 20, above 0 and below 50 % gives
        /// 30, and 50 % or more gives 60. At 72 %, for example, 60 silent ticks are allowed before
        /// Skip.
        /// </summary>
        void UpdateMaxSkipCounter(double updatePercentage)
        {
            if (updatePercentage == 0)
            {
                mMaxSkipCounter = 20;
            }
            else if (updatePercentage < 50)
            {
                mMaxSkipCounter = 30;
            }
            else
            {
                mMaxSkipCounter = 60;
            }
        }

        /// <summary>
        /// Moves the counter to the threshold, so the next tick reports Skip unless something
        /// resets it first.
        /// </summary>
        void SetSkipCounterToMax()
        {
            mSkipCounter = mMaxSkipCounter;
        }

        /// <summary>
        /// Same 5-second-step wait as WaitToReceiveGetTelritorInfo, but for the given remainder,
        /// and the first check comes only after the first sleep. 18,000 ms gives sleeps of 5,000,
        /// 5,000, 5,000 and 3,000. It then goes to the terms screen or straight to installation.
        /// </summary>
        void WaitCheckAndShowScreen(int remainingMilliSec)
        {
            InstallerLog.WriteToLogFile("WaitCheckAndShowScreen : In", string.Empty);
            int allowedWaitTimeInMilliSec = remainingMilliSec;
            mIsStopSkipCounter = true;
            bool isShowInstallScreen = true;
            while (isShowInstallScreen)
            {
                if (allowedWaitTimeInMilliSec > 5000)
                {
                    System.Threading.Thread.Sleep(5000);
                    allowedWaitTimeInMilliSec = allowedWaitTimeInMilliSec - 5000;
                }
                else
                {
                    System.Threading.Thread.Sleep(allowedWaitTimeInMilliSec);
                    break;
                }
                isShowInstallScreen = IsShowInstallScreenFun();
            }
            mIsStopSkipCounter = false;
            ShowPanelBeginInvokeAndStartInstallation();
            InstallerLog.WriteToLogFile("WaitCheckAndShowScreen : Out", string.Empty);
        }

        /// <summary>
        /// Called from the Closed handler; Window does not implement IDisposable, so nothing
        /// disposes these resources automatically. SuppressFinalize keeps the finalizer from
        /// running and logging again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing is true only from Dispose(). The finalizer passes false, which releases
        /// nothing and just sets the flag. The flag is set either way, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (!IsDisposed)
            {
                if (Disposing)
                {
                    InstallerLog.WriteToLogFile("Disposing In - InstallerWindow", string.Empty);
                    if (mMsiDownloaderWebClient != null)
                    {
                        mMsiDownloaderWebClient.Dispose();
                    }
                    if (mMsiDownloadProgressTimer != null)
                    {
                        mMsiDownloadProgressTimer.Dispose();
                    }
                    if (mMsiInstallProgressTimer != null)
                    {
                        mMsiInstallProgressTimer.Dispose();
                    }
                    if (mSlideShowTimer != null)
                    {
                        mSlideShowTimer.Dispose();
                    }
                    if (mSkipTimer != null)
                    {
                        mSkipTimer.Dispose();
                    }
                    if (mMsiInstallationWorker != null)
                    {
                        mMsiInstallationWorker.Dispose();
                    }
                    if (mWebClientForDownloadingAnyFile != null)
                    {
                        mWebClientForDownloadingAnyFile.Dispose();
                    }
                    if (mBrowserInstallationWorker != null)
                    {
                        mBrowserInstallationWorker.Dispose();
                    }
                    InstallerLog.WriteToLogFile("Disposing Out - InstallerWindow", string.Empty);
                }
            }
            IsDisposed = true;
        }

        /// <summary>
        /// Logs around Dispose(false), which releases nothing; it runs only when Dispose was never
        /// called.
        /// </summary>
        ~InstallerWindow()
        {
            InstallerLog.WriteToLogFile("Disposing In - ~InstallerWindow", string.Empty);
            Dispose(false);
            InstallerLog.WriteToLogFile("Disposing Out - ~InstallerWindow", string.Empty);
        }
    }
}
