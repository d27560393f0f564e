/*
 * Supports installing, upgrading and removing a desktop app that runs alongside a Windows service
 * and an HTTPS listener on localhost. Registry readers find the installed product through the
 * packed codes under Installer\UpgradeCodes and the Uninstall key. File helpers find, hash, copy
 * and delete installer packages in each user's roaming folder or in ProgramData. Shutdown and
 * launch go through custom commands to the service and through HTTPS calls to localhost ports read
 * from a per-user file. The SSL path removes the old certificate, creates a new one, adds it to
 * the machine Root store, records its thumbprint in the registry and runs elevated netsh bindings,
 * in that order, and every step of that path reads or writes that registry thumbprint value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Net;
using System.IO;
using System.Net.Security;
using Telritor.Helpers;
using Telritor.Helpers.Crypto;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Microsoft.Win32;
using Telritor.Solution;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Telritor;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using PKCS = Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Asn1.Pkcs;
using Microsoft.Shell;

namespace Telritor.Installer
{
    /// <summary>
    /// Static members do nearly all the work; an instance only carries a SafeHandle, which is
    /// released through the dispose pattern near the end of the class.
    /// </summary>
    public class InstallerHelper : IDisposable
    {
        #region Constants and Enumeration

        // Minimum Diskspace Needed in the Installer Drive 
        private const long MinRequiredDiskspaceForInstallerDrive = 104857600L;

        /// <summary>
        /// Group lengths used by Reverse to convert between a GUID and the packed 32-character form
        /// used under Installer\UpgradeCodes. The groups are 8, 4 and 4 plus eight pairs of 2,
        /// which sum to 32, so every hex digit is covered once and each group is reversed in place.
        /// </summary>
        private static readonly int[] GuidRegistryFormatPattern = new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

        /// <summary>
        /// Holds the last status name set by UpdateProgressString. Because it is static, it is
        /// shared by all callers, and it stays null until the first update.
        /// </summary>
        public static string InstallerStatus { get; set; }

        // netsh http add sslcert ipport="0.0.0.0:52153" certhash="c20df6b80db7a97ed0968805638a67b953ed1a14" appid={e3c8fd47-83c1-4110-88ac-09f585529a82}
        const string CA_APPID = "{e3c8fd47-83c1-4110-88ac-09f585529a82}";
        /// <summary>
        /// Identifier passed to the single-instance check in IsTelritorAppRunning.
        /// </summary>
        const string WBUniqueAppID = "WB56988C95-005E-4CAF-87A5-5CEB335ECF90";

        /// <summary>
        /// GetCurrentRegisteredVersion lowercases this code, packs it and searches UpgradeCodes for
        /// it.
        /// </summary>
        const string WB_INSTALLER_UPGRADATION_KEY = "{9BCFC08A-AC71-42EB-8032-4E29A6FF19DA}"; // Telritor_Installer_Upgradation_Code_v_0_0_1

        /// <summary>
        /// Name of the HKLM\SOFTWARE\Telritor value holding the localhost certificate thumbprint.
        /// </summary>
        public const string REG_WB_CERT_KEY = "CertThumbPrintInstaller";

        public const string WB_INSTALL_CODE = "111";
        public const string WB_PACKAGE_CODE = "222";
        public const string WB_SETTING_CODE = "333";

        /// <summary>
        /// Upper bound on the uninstall, generate and bind cycles in ReBindSSL; with 3, one run
        /// creates at most three certificates.
        /// </summary>
        private const int maxBindSslWithAppRetryCount = 3;

        /// <summary>
        /// Set at the end of Dispose(bool), so later calls skip the disposing branch.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// TelritorServiceForAutoLaunchWithCredentialsNancyCall tries these ports in this order,
        /// and the first one that answers with the exact text success ends the search.
        /// </summary>
        private static string[] NANCYPORTS_FOR_WIN_SERVICE = new string[] { "9102", "5362", "12459", "13086", "19614", "24921" };

        /// <summary>
        /// Resolved once, when the type is initialized, from the 32-bit Program Files folder; the
        /// shell extension DLL paths given to RegAsm are built from it.
        /// </summary>
        private static string WB_PROG_FILES = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "Telritor");
        #endregion

        /// <summary>
        /// True when either name appears in the default value of a registered StartMenuInternet
        /// client; firefox is checked only when the chrome check finds nothing.
        /// </summary>
        public static bool IsChromeOrFirefoxInstalledOnMachine()
        {
            if (IsBrowserInstalled("chrome") || IsBrowserInstalled("firefox"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the Firefox exception writer on a thread-pool task and returns at once. The task is
        /// not kept, so its completion and any exception it throws are never seen by the caller.
        /// </summary>
        public static void RegisterCertExceptionInFirefoxTask()
        {
            Task task = new Task(RegisterCertExceptionInFirefox);
            task.Start();
        }

        /// <summary>
        /// Runs a browser installer with the given arguments in a hidden window and blocks until it
        /// exits. It then logs the exit code and deletes the installer file, whatever that code
        /// was. A missing file is only logged, and errors are logged, never thrown.
        /// </summary>
        public static void InstallBrowserTask(string filePath, string fileArgs)
        {
            Process process = null;
            try
            {
                InstallerLog.WriteToLogFile("InstallBrowserTask() => In", InstallerLog.LogFileName);
                if (!File.Exists(filePath))
                {
                    InstallerLog.WriteToLogFile("InstallBrowserTask(). Browser file does not exist. : " + filePath, InstallerLog.LogFileName);
                    return;
                }

                ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = filePath;
                psi.Arguments = fileArgs;
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                InstallerLog.WriteToLogFile("InstallBrowserTask(). Starting browser installation Process", InstallerLog.LogFileName);
                process = Process.Start(psi);
                process.WaitForExit();
                InstallerLog.WriteToLogFile("InstallBrowserTask().  process.ExitCode : " + process.ExitCode, InstallerLog.LogFileName);
                // If DeleteFile can't delete the file, it renames it to the next free numbered
                // name beside it.
                DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("InstallBrowserTask() Failed. " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                // Close frees the process handle; it does not end the process, which has already
                // exited at this point.
                if (process != null)
                {
                    process.Close();
                }
            }

        }

        /// <summary>
        /// Tries chrome.exe, then firefox.exe, then whatever the shell opens for the URL, and stops
        /// at the first Process.Start that does not throw. A null, empty or blank URL returns false
        /// without trying anything.
        /// </summary>
        public static bool OpenURLInBrowser(string url)
        {
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    return false;
                }

                isSuccess = InstallerHelper.OpenURLInBrowser(url, "chrome.exe");
                if (!isSuccess)
                {
                    isSuccess = InstallerHelper.OpenURLInBrowser(url, "firefox.exe");
                    if (!isSuccess)
                    {
                        isSuccess = InstallerHelper.OpenURLInDefaultBrowser(url);
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("OpenURLInBrowser() : " + ex, InstallerLog.LogFileName);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// This wrapper and ShowTerms return whether any of the three launch attempts in
        /// OpenURLInBrowser succeeded.
        /// </summary>
        public static bool ShowPrivacyPolicy()
        {
            return OpenURLInBrowser("https://product.example/privacy");
        }

        public static bool ShowTerms()
        {
            return OpenURLInBrowser("https://product.example/terms");
        }

        /// <summary>
        /// This can check for chrome and firefox
        /// </summary>
        private static bool IsBrowserInstalled(string requestedBrowserName)
        {
            // Get all browsers installed in "StartMenuInternet" key.
            RegistryKey regKey = null;
            // Prefers the WOW6432Node view of StartMenuInternet and reads the native key only when
            // that one is absent. On a 64-bit system that has both keys, only the WOW6432Node list
            // is searched.
            regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
            if (regKey == null)
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
            if (regKey == null)
                return false;

            // Each subkey is one registered browser client, and its unnamed default value holds
            // the display name. The match is a case-insensitive substring test, so any client
            // whose name merely contains the requested word counts.
            string[] browserNames = regKey.GetSubKeyNames();

            for (int i = 0; i < browserNames.Length; i++)
            {
                string browserName = string.Empty;
                RegistryKey browserKey = regKey.OpenSubKey(browserNames[i]);
                browserName = (string)browserKey.GetValue(null);
                browserKey.Close();

                if (browserName.ToLower().Contains(requestedBrowserName.ToLower()))
                {
                    regKey.Close();
                    return true;
                }
            }

            regKey.Close();
            return false;
        }

        /// <summary>
        /// Delegates to AddExceptionInFirefox; RegisterCertExceptionInFirefoxTask runs it on a
        /// background task.
        /// </summary>
        private static void RegisterCertExceptionInFirefox()
        {
            AddExceptionInFirefox add = new AddExceptionInFirefox();
            add.AddExceptionInFirefoxFile();
        }

        /// <summary>
        /// Starts the named executable with the URL as its argument, and the shell resolves a bare
        /// name such as chrome.exe. An executable that can't be found surfaces as an exception,
        /// which becomes false.
        /// </summary>
        private static bool OpenURLInBrowser(string url, string browserExeName)
        {
            try
            {
                Process process = System.Diagnostics.Process.Start(browserExeName, url);

                NativeHelper.SetProcessWindowInForeground(process);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("OpenURLInBrowser(string urlPath, string browserName) : " + ex, InstallerLog.LogFileName);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the URL itself as the file to start, so the shell opens it with the handler
        /// registered for its scheme.
        /// </summary>
        private static bool OpenURLInDefaultBrowser(string url)
        {
            try
            {
                Process process = System.Diagnostics.Process.Start(url);
                NativeHelper.SetProcessWindowInForeground(process);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("OpenURLInDefaultBrowser : " + ex, InstallerLog.LogFileName);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Check is Set to 0 then dont check the Installer MSI exsacness 
        /// Set manually on the Registry
        /// </summary>
        /// <returns>0- Do not check the Installer exist or not ,1- Default true</returns>
        public static int IsCheckInstallerVersion()
        {
            RegistryKey hDescKey = null;
            RegistryKey hKeySubkey = null;

            try
            {
                // On a 64-bit OS the 64-bit view reads the native SOFTWARE key, not the
                // WOW6432Node copy that a 32-bit process would otherwise be redirected to.
                if (Environment.Is64BitOperatingSystem)
                {
                    hDescKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    hDescKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                hKeySubkey = hDescKey.OpenSubKey(@"SOFTWARE\Telritor");
                // Only a value that parses to 0 returns 0. A missing key leaves hKeySubkey null,
                // so GetValue throws, and a non-numeric value makes Convert.ToInt32 throw. Both
                // are caught and logged, and the default 1 is returned.
                object value = hKeySubkey.GetValue("IsCheckInstallerVersion");

                if (value != null && Convert.ToInt32(value.ToString()) == 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("IsCheckInstallerVersion() : " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                if (hDescKey != null)
                {
                    hDescKey.Dispose();
                }

                if (hKeySubkey != null)
                {
                    hKeySubkey.Dispose();
                }

            }
            return 1;
        }

        #region Get Installer from Registry

        /// <summary>
        /// Returns the DeveloperMsi string from the product's HKLM key, or an empty string when the
        /// key or value is missing. A missing key makes OpenSubKey return null, so GetValue throws
        /// and the catch logs it. The path is logged only when one was found.
        /// </summary>
        public static string GetDeveloperMsi()
        {
            string msiFile = string.Empty;

            RegistryKey hDescKey = null;
            RegistryKey hKeySubkey = null;

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    hDescKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    hDescKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                hKeySubkey = hDescKey.OpenSubKey(@"SOFTWARE\Telritor");
                object value = hKeySubkey.GetValue("DeveloperMsi");

                if (value != null)
                {
                    msiFile = value.ToString();
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetDeveloperMsi() : " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                if (hKeySubkey != null)
                {
                    hKeySubkey.Dispose();
                }
                if (hDescKey != null)
                {
                    hDescKey.Dispose();
                }
            }

            if (!string.IsNullOrEmpty(msiFile))
            {
                InstallerLog.WriteToLogFile("DeveloperMsi : " + msiFile, InstallerLog.LogFileName);
            }
            return msiFile;
        }

        #endregion

        #region Get Diskspace

        /// <summary>
        /// Compares DriveInfo.Name exactly, so the argument must be a root such as C:\ with its
        /// trailing separator. A drive that is not ready or not found gives -1.
        /// </summary>
        public static long GetTotalFreeSpaceForDrive(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks the drive that holds the temp folder. For example, 50 MB free is below the 100
        /// MiB floor, so the result is false; a drive that can't be found gives -1, which is also
        /// below it.
        /// </summary>
        public static bool IsDiskspaceAvailable()
        {
            DriveInfo di = new DriveInfo(Path.GetTempPath());
            string installerDriveName = di.Name;

            long totalFreeSpace = GetTotalFreeSpaceForDrive(installerDriveName);

            if (totalFreeSpace < MinRequiredDiskspaceForInstallerDrive)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Close Application

        // Starts explorer through the service and checks for up to 10 seconds whether it is running.
        private static bool StartExplorerUsingService()
        {
            // The flag is named for failure: the method returns true when explorer could not be
            // confirmed running, and false when it was found.
            bool isExplorerProcessCheckFailed = true;
            int count = 0;

            try
            {
                // Makes sure the service is running, waiting up to 60 seconds, before the custom
                // command is sent; ExecuteCommand on a service that is not running throws.
                InstallerHelper.StartServiceWithAdmin(60);

                ServiceController ctl = new ServiceController("Telritor Service");
                // Sends custom control code 199 to the service, after which the loop below expects
                // an explorer process to appear.
                ctl.ExecuteCommand(199);

                // Polls once a second for up to 10 checks. count is the number of one-second waits
                // that passed and is logged; for example, explorer found on the third check logs
                // 2.
                for (; count < 10; count++)
                {
                    var procList = Process.GetProcesses().Where(p => p.ProcessName == "explorer").ToList();

                    if (procList == null || procList.Count == 0)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        isExplorerProcessCheckFailed = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                isExplorerProcessCheckFailed = true;
                InstallerLog.WriteToLogFile("Could not start explorer using window service. Exception - " + ex, InstallerLog.LogFileName);
            }

            InstallerLog.WriteToLogFile("StartExplorerUsingService Status : " + (!isExplorerProcessCheckFailed ? "true" : "false") + " Check Status count in seconds : " + count, InstallerLog.LogFileName);

            return isExplorerProcessCheckFailed;
        }

        /// <summary>
        /// Restarts explorer: it kills every explorer process, waits 5 seconds, then waits up to 10
        /// more for one to appear again, and asks the service to start one if none appears. Returns
        /// true on failure, and false when an explorer process is found at the end.
        /// </summary>
        public static bool KillExplorer()
        {
            bool isExplorerStopFailed = false;

            try
            {
                var procList = Process.GetProcesses().Where(p => p.ProcessName == "explorer").ToList();

                if (procList != null && procList.Count > 0)
                {
                    InstallerLog.WriteToLogFile("Explorer is running, try to auto start explorer " + procList.Count + "using killExplorer.", InstallerLog.LogFileName);
                    foreach (Process item in procList)
                    {
                        try
                        {
                            // A failed kill marks the whole restart as failed and skips both the
                            // auto-restart wait and the service fallback, although the remaining
                            // processes are still killed.
                            item.Kill();
                        }
                        catch (Exception ex)
                        {
                            InstallerLog.WriteToLogFile("KillExplorer : Exception - " + ex, InstallerLog.LogFileName);
                            isExplorerStopFailed = true;
                        }
                    }

                    // This fixed pause comes before the polling loop, so the whole auto-restart
                    // wait can reach about 15 seconds.
                    Thread.Sleep(5000);

                    // Confirm
                    if (!isExplorerStopFailed)
                    {
                        // Explorer process terminated
                        // Wait for it to be auto restarted
                        {
                            // Explorer sub process not working. So waiting for auto restart only
                            int timeoutCount = 0;
                            // Stops at the first check that finds explorer. The log adds 1 to
                            // timeoutCount, so a hit on the first check logs 1 Sec, and no hit at
                            // all logs 11.
                            for (timeoutCount = 0; timeoutCount < 10; timeoutCount++)
                            {
                                procList = Process.GetProcesses().Where(p => p.ProcessName == "explorer").ToList();
                                if (procList != null && procList.Count != 0)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                            }

                            InstallerLog.WriteToLogFile("KillExplorer : Auto Restart wait - " + (timeoutCount + 1) + " Sec", InstallerLog.LogFileName);
                        }
                    }
                }
                // This branch is also reached when no explorer was running at the start, and in
                // that case the service is asked to start one directly.
                if (!isExplorerStopFailed)
                {
                    // Auto restart has not been successful  so do manual start of explorer
                    procList = Process.GetProcesses().Where(p => p.ProcessName == "explorer").ToList();

                    if (procList == null || procList.Count == 0)
                    {
                        InstallerLog.WriteToLogFile("KillExplorer : window service is called to start explorer. ", InstallerLog.LogFileName);
                        // StartExplorerUsingService also returns true on failure, matching what
                        // this method's own return value means.
                        isExplorerStopFailed = InstallerHelper.StartExplorerUsingService();
                    }
                }
            }
            catch (Exception ex)
            {
                isExplorerStopFailed = true;
                InstallerLog.WriteToLogFile(@"KillExplorer : Starting explorer using installer. This will create issue related to system
tray icon. User must have to restart application. Provide reboot message here to user as msi may not have given reboot exitcode so at least we must give this message. : " + ex, InstallerLog.LogFileName);
                try
                {
                    // Last resort from the outer catch: explorer is started from this process, and
                    // the method still returns true either way.
                    Process.Start(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), @"explorer.exe"));
                }
                catch (Exception ex2)
                {
                    InstallerLog.WriteToLogFile("KillExplorer : Exception while starting explorer manually in Admin mode - " + ex2, InstallerLog.LogFileName);
                }
            }
            return isExplorerStopFailed;
        }

        /// <summary>
        /// Kills every process named Telritor, compared case-insensitively. Returns true when none is
        /// found.
        /// </summary>
        public static bool KillApp()
        {
            bool isKillSuccess = true;
            try
            {
                // Both sides are lowercased, so any casing of the process name matches; processes
                // with empty names are filtered out first.
                List<Process> procList = Process.GetProcesses().Where(p => !(string.IsNullOrEmpty(p.ProcessName)) && p.ProcessName.ToLower() == "Telritor".ToLower()).ToList();

                if (procList != null && procList.Count > 0)
                {
                    InstallerLog.WriteToLogFile("Running App found. Trying to kill its process. ", InstallerLog.LogFileName);
                    foreach (Process item in procList)
                    {
                        try
                        {
                            item.Kill();
                            // The flag is reassigned for each process, so the result reflects only
                            // the last kill attempt.
                            isKillSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            InstallerLog.WriteToLogFile("KillApp() : " + ex, InstallerLog.LogFileName);
                            isKillSuccess = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("KillApp() : " + ex, InstallerLog.LogFileName);
                isKillSuccess = false;
            }
            return isKillSuccess;
        }

        /// <summary>
        /// Walks each user roaming folder that has a currentuser.da file, reads the stored port and
        /// asks that HTTPS listener to close the app, stopping at the first exact Success reply.
        /// nancyPort is updated through ref as each file is read, so the caller sees the last port
        /// read. With no such folders, no request is made and Failed is returned.
        /// </summary>
        public static string SendCloseApplicationCommandToNancy(ref string nancyPort)
        {
            List<string> rUsrPaths = GetRunningAppUserPathList();
            string targetDirectory = string.Empty;
            string responce = "Failed";

            foreach (string startPath in rUsrPaths)
            {
                try
                {
                    GetTargetDirectoryAndNancyPort(startPath, ref targetDirectory, ref nancyPort);

                    using (WebClient wc = new WebClient())
                    {
                        if (!string.IsNullOrEmpty(nancyPort))
                        {
                            responce = wc.DownloadString("https://localhost:" + nancyPort + "/closeApp/");
                        }
                        else
                        {
                            // 9101 is used when no port could be read for this user.
                            responce = wc.DownloadString("https://localhost:9101/closeApp/");
                        }
                    }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("SendCloseApplicationCommandToNancy() : " + ex, InstallerLog.LogFileName);
                    responce = "Failed";
                }

                if (responce == "Success")
                {
                    break;
                }
            }

            InstallerLog.WriteToLogFile("SendCloseApplicationCommandToNancy isAppClosed :  " + responce, InstallerLog.LogFileName);
            return responce;
        }

        /// <summary>
        /// Gives you current WB.EXE path and Nancy port
        /// </summary>
        /// <param name="appDataLocation"></param>
        /// <param name="targetDir"></param>
        /// <param name="nancyPort"></param>
        public static void GetTargetDirectoryAndNancyPort(string appDataLocation, ref string targetDir, ref string nancyPort)
        {
            try
            {
                // Reading the telritor current dir value from RoamingUserData ## THIS SEPRATROR IS SAME AS WB.EXE ACTS
                String[] splitValue = new String[] { "##$##" };
                // Path.Combine with one argument returns the ApplicationData path unchanged, so an
                // empty appDataLocation means the current user's roaming folder.
                string userDataLocation = string.IsNullOrEmpty(appDataLocation) ? Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)) : appDataLocation;
                var wbfileLocation = Path.Combine(userDataLocation, "Telritor", "currentuser.da");


                string value = string.Empty;
                // A missing file throws here and ends in the outer catch, leaving both ref values
                // as the caller passed them.
                using (StreamReader reader = new StreamReader(wbfileLocation, System.Text.Encoding.UTF8))
                {
                    value = reader.ReadToEnd();
                }
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                try
                {
                    // For example, 'C:\Apps\X##$##9102' splits into 'C:\Apps\X' and '9102', giving
                    // targetDir 'c:\apps\x' and nancyPort '9102'. With no separator there is only
                    // one element, so values[1] throws after targetDir was already set, and the
                    // inner catch returns.
                    string[] values = value.Split(splitValue, StringSplitOptions.None);

                    if (values != null && !string.IsNullOrEmpty(values[0]))
                    {
                        targetDir = values[0].ToLowerInvariant();
                    }

                    if (values != null && !string.IsNullOrEmpty(values[1]))
                    {
                        nancyPort = values[1].ToLowerInvariant();
                    }
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("Exception1 in GetTargetDirectoryAndNancyPort : " + ex, InstallerLog.LogFileName);
                    return;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception2 in GetTargetDirectoryAndNancyPort : " + ex, InstallerLog.LogFileName);
            }
        }

        //For launching application after completion of instalaltion process
        public static bool IsTelritorAppRunning(string nancyPort)
        {
            // Cleanup runs straight after the single-instance check and before the ping fallback;
            // the result is true if either the check or the ping reports a running app.
            bool isIPCProcessRunning = SingleInstance<App>.CheckIfInstanceRunning(WBUniqueAppID);
            SingleInstance<App>.Cleanup();

            return isIPCProcessRunning || IsTelritorApRunningChkByNancy(nancyPort);
        }

        /// <summary>
        /// Any completed /PingApp request, whatever its body, means the app is running. Only a
        /// WebException, such as a refused connection, a TLS error or an HTTP error status, means
        /// it is not; other exceptions reach the caller. An empty port falls back to 9101.
        /// </summary>
        public static bool IsTelritorApRunningChkByNancy(string nancyPort)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    if (!string.IsNullOrEmpty(nancyPort))
                    {
                        wc.DownloadString("https://localhost:" + nancyPort + "/PingApp");
                    }
                    else
                    {
                        wc.DownloadString("https://localhost:9101/PingApp");
                    }

                }
            }
            catch (WebException)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region File and Folder Manipulation

        /// <summary>
        /// File.Exists returns false both for missing files and for paths it can't access, so
        /// GetAttributes is tried as a second check and the Archive bit then decides. A path that
        /// does not exist throws FileNotFoundException there and gives false, while an access error
        /// gives true.
        /// </summary>
        public static bool FileExists(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    return true;
                }

                FileAttributes attributes = File.GetAttributes(path);
                return (attributes & FileAttributes.Archive) == FileAttributes.Archive;
            }
            catch (UnauthorizedAccessException ex)
            {
                InstallerLog.WriteToLogFile("FileExists : Exception1 - " + ex + " FilePath : " + path, InstallerLog.LogFileName);
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("FileExists : Exception2 - " + ex + " FilePath : " + path, InstallerLog.LogFileName);
                return false;
            }
        }

        /// <summary>
        /// The file counts as locked when an exclusive read-write open throws an IOException. A
        /// missing file throws a FileNotFoundException, which is an IOException, so it also reports
        /// as locked; other exception types reach the caller.
        /// </summary>
        private bool IsFileLocked(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            System.IO.FileStream fs = null;
            try
            {
                fs = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }
            catch (IOException ex)
            {
                InstallerLog.WriteToLogFile("IsFileLocked : Exception - " + ex, InstallerLog.LogFileName);
                return true;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Any read failure, including a missing file, gives an empty string, so an empty file and
        /// a failed read look the same to the caller.
        /// </summary>
        public static string ReadFile(string filePath)
        {
            try
            {
                // Open the file to read from.
                return File.ReadAllText(filePath);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds a free path beside destinationPath by appending a counter until neither a file nor
        /// a directory has that name. If C:\d\setup.msi exists, the result is C:\d\setup (1).msi,
        /// then setup (2).msi. With whitespace removal, 'my setup.msi' becomes mysetup.msi, then
        /// mysetup(1).msi with no space.
        /// </summary>
        public static string GetDestinationFileFolderName(string destinationPath, bool isRemoveWhiteSpaceFromName = false)
        {
            string fileName = Path.GetFileNameWithoutExtension(destinationPath);

            if (isRemoveWhiteSpaceFromName)
            {
                fileName = RemoveWhiteSpaceInBetween(fileName);
            }

            string fileFolderPath = Path.GetDirectoryName(destinationPath) + Path.DirectorySeparatorChar + fileName;

            int count = 1;

            string extension = Path.GetExtension(destinationPath);

            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }

            string fileNameExtension = fileFolderPath + extension;

            while (File.Exists(fileNameExtension) || Directory.Exists(fileNameExtension))
            {
                string tempFileFolderName = string.Empty;

                if (isRemoveWhiteSpaceFromName)
                {
                    tempFileFolderName = string.Format("{0}({1})", fileFolderPath, count++);
                }
                else
                {
                    tempFileFolderName = string.Format("{0} ({1})", fileFolderPath, count++);
                }

                fileNameExtension = tempFileFolderName + extension;
            }


            return fileNameExtension;
        }

        /// <summary>
        /// Copies only when the source exists. File.Copy is called without overwrite, so an
        /// existing target throws, is logged, and false is returned; a missing source returns false
        /// with nothing logged beyond the first line.
        /// </summary>
        public static bool CopyFile(string souceFilePath, string tragetFilePath)
        {
            try
            {
                InstallerLog.WriteToLogFile("CopyFile From :" + Path.GetFileName(souceFilePath) + " to :" + Path.GetFileName(tragetFilePath), InstallerLog.LogFileName);

                if (File.Exists(souceFilePath))
                {
                    File.Copy(souceFilePath, tragetFilePath);

                    return true;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CopyFile From :" + Path.GetFileName(souceFilePath) + " to :" + Path.GetFileName(tragetFilePath) + "  Exception - " + ex, InstallerLog.LogFileName);
            }
            return false;
        }

        /// <summary>
        /// When the delete fails, the file is moved to the next free numbered name beside it (see
        /// GetDestinationFileFolderName), which frees the original name even though the content
        /// remains. A missing file does nothing.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            try
            {
                InstallerLog.WriteToLogFile("Deletefile : " + filePath, InstallerLog.LogFileName);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    InstallerLog.WriteToLogFile("DeleteFile Failed to delete file : " + filePath + "  Exception - " + ex, InstallerLog.LogFileName);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        File.Move(filePath, GetDestinationFileFolderName(filePath));
                    }
                }
                catch (Exception ex1)
                {
                    InstallerLog.WriteToLogFile("DeleteFile(string filePath) Failed to rename file : " + filePath + "  Exception - " + ex1, InstallerLog.LogFileName);
                }
            }
        }

        /// <summary>
        /// Unlike DeleteFile, this returns whether a delete happened: false for a missing file or
        /// any error, with no rename fallback.
        /// </summary>
        public static bool DeleteFile2(string souceFilePath)
        {
            try
            {
                InstallerLog.WriteToLogFile("DeleteFile From : " + souceFilePath, InstallerLog.LogFileName);

                if (File.Exists(souceFilePath))
                {
                    File.Delete(souceFilePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DeleteFile From : " + Path.GetFileName(souceFilePath) + "  Exception - " + ex, InstallerLog.LogFileName);
            }
            return false;
        }

        /// <summary>
        /// Hashes the file with SHA-1, allowing up to 3 attempts, and compares with an ordinal,
        /// case-sensitive Equals. fileHash must therefore be 40 lowercase hex digits to match, and
        /// an empty hash on either side never matches.
        /// </summary>
        public static bool ValidateHashOfFile(string filePath, string fileHash)
        {
            string genratedHash = GenerateHash(filePath, 3);

            if (!string.IsNullOrEmpty(genratedHash) && !string.IsNullOrEmpty(fileHash) && fileHash.Equals(genratedHash))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches every user's roaming temp folder first, then the ProgramData folder, and
        /// returns the first file whose hash matches; an empty string means neither place had one.
        /// </summary>
        public static string GetMatchingHashFile(string fileHash)
        {
            string matchingHashFilePath = GetMatchingHashFileFromUserAppData(fileHash);

            if (!string.IsNullOrEmpty(matchingHashFilePath))
            {
                return matchingHashFilePath;
            }

            matchingHashFilePath = GetMatchingHashFileFromProgramData(fileHash);

            if (!string.IsNullOrEmpty(matchingHashFilePath))
            {
                return matchingHashFilePath;
            }

            return matchingHashFilePath;
        }

        #endregion

        #region Hash Check

        /// <summary>
        /// Selects the hashing scheme for GenerateHash, where SHA1_HASH is the default.
        /// </summary>
        public enum HashType
        {
            SHA1_HASH = 0,
            SHA1_HASHOF_PIECEHASH = 1,
            SHA1_PIECEBYPIECE_HASH = 2
        }

        private static string GenerateHash(string filePath, int retryCount, HashType hashType = HashType.SHA1_HASH)
        {
            string downloadedFileHash = string.Empty;

            switch (hashType)
            {
                case HashType.SHA1_HASH:

                    downloadedFileHash = Sha1HashGenerate(filePath, retryCount);

                    break;
                case HashType.SHA1_HASHOF_PIECEHASH:
                    {

                    }
                    break;
                case HashType.SHA1_PIECEBYPIECE_HASH:
                    {

                    }
                    break;
                default:
                    break;
            }

            return downloadedFileHash;
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so it can be hashed while another process still
        /// has it open for writing. An IOException such as a sharing violation waits 200 ms and
        /// retries, up to retryCount attempts in all; any other exception returns empty at once.
        /// For example, with retryCount 3 and the file locked throughout, there are three attempts,
        /// about 600 ms of sleep and an empty result.
        /// </summary>
        private static string Sha1HashGenerate(string filePath, int retryCount, bool isUseSleep = true)
        {
            if (!InstallerHelper.FileExists(filePath))
            {
                InstallerLog.WriteToLogFile("Sha1HashGenerate : File does not exist.  FilePath : " + filePath, InstallerLog.LogFileName);
                return string.Empty;
            }

            string hash = string.Empty;

            for (int retryIndex = 0; retryIndex < retryCount; retryIndex++)
            {
                try
                {
                    using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        SHA1 sha1 = SHA1.Create();
                        sha1.ComputeHash(fileStream);
                        // BitConverter produces 'A1-B2-...'; removing the dashes and lowercasing
                        // gives 40 hex characters for the 20-byte SHA-1 digest.
                        hash = BitConverter.ToString(sha1.Hash).Replace("-", string.Empty).ToLower();

                        if (isUseSleep)
                        {
                            // Sleep(0) only yields the rest of the time slice to other ready
                            // threads and adds no fixed delay.
                            Thread.Sleep(0);
                        }

                        break;
                    }
                }
                catch (IOException ex)
                {
                    InstallerLog.WriteToLogFile("Sha1HashGenerate : Exception1 - " + ex + " FilePath : " + filePath, InstallerLog.LogFileName);
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("Sha1HashGenerate : Exception2 - " + ex + " FilePath : " + filePath, InstallerLog.LogFileName);
                    return string.Empty;
                }
            }

            return hash;
        }

        /// <summary>
        /// Considers only files in the ProgramData product folder whose names start with wbsetup,
        /// because GetFileNameWithoutExtension strips .msi. That covers wbsetup.msi and numbered
        /// names such as wbsetup (1).msi; the case-sensitive StartsWith skips WBSetup.msi.
        /// </summary>
        private static string GetMatchingHashFileFromProgramData(string fileHash)
        {
            string programDataFolderPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Telritor");

            // Search for file in ProgramData Folder..
            if (Directory.Exists(programDataFolderPath))
            {
                var filesInProgramData = new DirectoryInfo(programDataFolderPath)
                    .GetFiles().Where(x => x.Name.StartsWith(Path.GetFileNameWithoutExtension("wbsetup.msi"))).ToList();

                foreach (FileInfo item in filesInProgramData)
                {
                    // compare 
                    if (ValidateHashOfFile(item.FullName, fileHash))
                    {
                        InstallerLog.WriteToLogFile("Given Hash matched for file in ProgramDataFolder : " + item.FullName, InstallerLog.LogFileName);
                        return item.FullName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Applies the same prefix rule as the ProgramData search to the temp subfolder of each
        /// user's roaming product folder, in the order the Users directories are listed.
        /// </summary>
        private static string GetMatchingHashFileFromUserAppData(string fileHash)
        {
            List<string> usersFolderList = GetUsersTelritorDirectoryList();

            foreach (string directory in usersFolderList)
            {
                string tempFolder = Path.Combine(directory, "temp");

                if (Directory.Exists(tempFolder))
                {
                    var filesInTempFolder = new DirectoryInfo(tempFolder)
                        .GetFiles().Where(x => x.Name.StartsWith(Path.GetFileNameWithoutExtension("wbsetup.msi"))).ToList();

                    foreach (FileInfo item in filesInTempFolder)
                    {
                        // compare 
                        if (ValidateHashOfFile(item.FullName, fileHash))
                        {
                            InstallerLog.WriteToLogFile("Given Hash matched for required file in Userdata/Temp : " + item.FullName, InstallerLog.LogFileName);
                            return item.FullName;
                        }
                    }
                }
            }
            return string.Empty;
        }

        #endregion

        #region Get Version

        /// <summary>
        /// Resolves the installed version in three steps. The fixed upgrade code is packed and
        /// looked up under UpgradeCodes to get the single product code, whose braced uppercase form
        /// names the Uninstall subkey, and that subkey's DisplayVersion is returned.
        /// isManyProductCodeExist reports when several product codes share the upgrade code. In
        /// that case, or on any miss or error, the result is empty.
        /// </summary>
        public static string GetCurrentRegisteredVersion(ref bool isManyProductCodeExist)
        {
            RegistryKey regHive = null;
            RegistryKey registryKey = null;
            try
            {
                string currentInstalledVersion = string.Empty;
                // A null Guid? becomes an empty string through ToString, which the next check
                // catches. A found code prints as lowercase 8-4-4-4-12 hex without braces.
                string guidStr = GetUpgradeCode(new Guid(WB_INSTALLER_UPGRADATION_KEY.ToLower()), ref isManyProductCodeExist).ToString();
                if (string.IsNullOrEmpty(guidStr))
                {
                    InstallerLog.WriteToLogFile("GetCurrentRegisteredVersion : No product code found or get null. ", InstallerLog.LogFileName);
                    return string.Empty;
                }

                string searchPath = string.Empty;
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    // On a 64-bit OS the entry is read from the Wow6432Node Uninstall key, which
                    // is where entries for 32-bit products are kept.
                    searchPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    searchPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                }

                // For example, product code 12345678-90ab-cdef-1234-567890abcdef gives
                // ...\Uninstall\{12345678-90AB-CDEF-1234-567890ABCDEF}.
                string productkey = searchPath + @"\{" + guidStr.ToUpper() + @"}";

                registryKey = regHive.OpenSubKey(productkey);
                if (registryKey == null)
                {
                    InstallerLog.WriteToLogFile("GetCurrentRegisteredVersion : No product code found or get null. Product Key : " + productkey, InstallerLog.LogFileName);

                    return currentInstalledVersion;
                }
                var value = registryKey.GetValue("DisplayVersion");
                if (value != null)
                {
                    currentInstalledVersion = value.ToString();
                    InstallerLog.WriteToLogFile("DisplayVersion : " + currentInstalledVersion, InstallerLog.LogFileName);
                    return currentInstalledVersion;
                }

                InstallerLog.WriteToLogFile("GetCurrentRegisteredVersion : DisplayVersion " + productkey + " not found.", InstallerLog.LogFileName);
                return string.Empty;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GetCurrentRegisteredVersion : " + ex, InstallerLog.LogFileName);
                return string.Empty;
            }
            finally
            {
                if (regHive != null)
                {
                    regHive.Dispose();
                }
                if (registryKey != null)
                {
                    registryKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Scans HKLM Installer\UpgradeCodes for the subkey named by the packed upgrade code; that
        /// subkey's value names are packed product codes. Exactly one is unpacked and returned with
        /// isManyProductCodeExist false, while more than one returns null with the flag true. No
        /// key, no match or an error returns null and leaves the flag as it was.
        /// </summary>
        public static Guid? GetUpgradeCode(Guid upgradeGuid, ref bool isManyProductCodeExist)
        {
            RegistryKey regHive = null;
            RegistryKey registryKey = null;

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                registryKey = regHive.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes");

                if (registryKey == null)
                {
                    InstallerLog.WriteToLogFile(@"Key not found : SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes", InstallerLog.LogFileName);

                    return null;
                }
                // Registry names use the packed form and are compared lowercased; see Reverse for
                // a worked example.
                string upgradeGuidStr = ConvertToRegistryFormat(upgradeGuid);
                upgradeGuidStr = upgradeGuidStr.ToLower();

                foreach (string subkeyName in registryKey.GetSubKeyNames())
                {
                    using (RegistryKey subkey = registryKey.OpenSubKey(subkeyName))
                    {
                        // RegistryKey.ToString gives the full path, such as
                        // HKEY_LOCAL_MACHINE\...\UpgradeCodes\<name>, so EndsWith effectively
                        // compares the subkey name; both sides are lowercased.
                        if (subkey != null && subkey.ToString().ToLower().EndsWith(upgradeGuidStr))
                        {
                            // Packed product codes are 32 hex characters with no braces or dashes.
                            // A matching subkey without any such value name falls through, and the
                            // scan continues.
                            if (subkey.GetValueNames().Any(s => s.Length == 32))
                            {
                                string[] valueNames = subkey.GetValueNames();
                                if (valueNames.Length == 1)
                                {
                                    isManyProductCodeExist = false;
                                    return ConvertFromRegistryFormat(valueNames.FirstOrDefault(s => s.Length == 32).ToString());
                                }
                                else if (valueNames.Length > 1)
                                {
                                    isManyProductCodeExist = true;
                                    InstallerLog.WriteToLogFile("GetUpgradeCode(). More then one product key found.", InstallerLog.LogFileName);
                                    return null;
                                }

                            }
                            subkey.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GetUpgradeCode : " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Dispose();
                }
                if (regHive != null)
                {
                    regHive.Dispose();
                }
            }

            InstallerLog.WriteToLogFile("GetUpgradeCode(). No product key found.", InstallerLog.LogFileName);
            return null;
        }

        /// <summary>
        /// Packs a GUID: its dashed text loses the dashes, and each group from
        /// GuidRegistryFormatPattern is reversed.
        /// </summary>
        private static string ConvertToRegistryFormat(Guid productCode)
        {
            return Reverse(productCode, GuidRegistryFormatPattern);
        }

        /// <summary>
        /// For a fixed pattern, Reverse undoes itself, so applying it again restores the 32-digit
        /// GUID text, which Guid.Parse accepts without dashes or braces. Any length other than 32
        /// throws before parsing.
        /// </summary>
        private static Guid ConvertFromRegistryFormat(string upgradeCode)
        {
            if (upgradeCode == null || upgradeCode.Length != 32)
            {
                throw new FormatException("Product code was in an invalid format");
            }

            upgradeCode = Reverse(upgradeCode, GuidRegistryFormatPattern);

            return Guid.Parse(upgradeCode);
        }

        /// <summary>
        /// Works on value.ToString() with dashes removed, so it accepts either a Guid in its
        /// default dashed form or an already packed string. For example,
        /// 12345678-90ab-cdef-1234-567890abcdef becomes 87654321 ba09 fedc 21 43 65 87 09 ba dc fe,
        /// joined as 87654321ba09fedc2143658709badcfe. A shorter input makes Substring throw.
        /// </summary>
        private static string Reverse(object value, params int[] pattern)
        {
            string guidString = value.ToString().Replace("-", "");

            var bufferString = new StringBuilder();

            int currentPosition = 0;

            foreach (int length in pattern)
            {
                bufferString.Append(guidString.Substring(currentPosition, length).Reverse().ToArray());
                currentPosition += length;
            }

            return bufferString.ToString();
        }

        #endregion

        #region Helper for Success or Failure bar ?

        /// <summary>
        /// Regex Option 
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string TrimAndRemoveWhiteSpace(string inputString)
        {
            try
            {
                RegexOptions options = RegexOptions.None;
                // Collapses runs of two or more spaces into one after trimming, so '  a   b '
                // becomes 'a b'. Tabs and newlines between words stay as they are, and a null
                // input throws inside the try and is returned unchanged.
                Regex regex = new Regex("[ ]{2,}", options);

                string output = regex.Replace(inputString.Trim(), " ");

                return output;
            }
            catch (Exception)
            {
                return inputString;
            }
        }

        /// <summary>
        /// Strips every whitespace character, so 'my setup' becomes 'mysetup';
        /// GetDestinationFileFolderName uses it. A null input makes Regex.Replace throw and is
        /// returned as null.
        /// </summary>
        public static string RemoveWhiteSpaceInBetween(string inputString)
        {
            try
            {
                return Regex.Replace(inputString, @"\s+", "");
            }
            catch (Exception)
            {
                return inputString;
            }
        }

        /// <summary>
        /// Stores the enum's name in the shared InstallerStatus property, replacing the previous
        /// status.
        /// </summary>
        public static void UpdateProgressString(InstallerStatus status)
        {
            InstallerStatus = status.ToString();
        }

        /// <summary>
        /// Reads the HTTP status only from a WebException whose Response is an HttpWebResponse,
        /// which means the server answered. Connection or TLS failures carry no such response and,
        /// like any other exception type, give (HttpStatusCode)0.
        /// </summary>
        public static HttpStatusCode GetHttpStatusCode(Exception err)
        {
            try
            {
                if (err is WebException)
                {
                    WebException webException = (WebException)err;
                    if (webException.Response is HttpWebResponse)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)webException.Response;
                        return httpResponse.StatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetHttpStatusCode Exception : " + ex, InstallerLog.LogFileName);
            }

            return (HttpStatusCode)0;
        }

        /// <summary>
        /// Builds &lt;root&gt;\Users\&lt;profile&gt;\AppData\Roaming\Telritor for every folder under
        /// Users on the ProgramData drive. Existence is not checked here, and any error gives an
        /// empty list.
        /// </summary>
        public static List<string> GetUsersTelritorDirectoryList()
        {
            try
            {
                // The Users folder is taken from the drive root of ProgramData, so C:\ProgramData
                // leads to C:\Users. Every subfolder there yields one entry, including shared
                // profiles such as Public.
                var dir = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                var dirInfo = new DirectoryInfo(dir);
                var driveroot = dirInfo.Root.Name;
                dir = Path.Combine(driveroot, "Users");

                var dirs = new DirectoryInfo(dir);

                return dirs.GetDirectories().Select(x => Path.Combine(x.FullName, "AppData", "Roaming", "Telritor")).ToList();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetUsersDirectoryList(). " + ex, InstallerLog.LogFileName);
                return new List<string>();
            }
        }

        /// <summary>
        /// Reads the Release DWORD of the .NET Framework 4 Full setup key and returns true when it
        /// is at least the fixed threshold 378389. A missing key or value throws inside the try and
        /// returns false. System information and both numbers are logged before the comparison.
        /// </summary>
        public static bool GetFramworkValue()
        {
            RegistryKey rkFrameworkv4DesiredVersion = null;

            try
            {
                int desiredFrameworkValue = 378389;
                string desiredFrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                rkFrameworkv4DesiredVersion = Registry.LocalMachine.OpenSubKey(desiredFrameworkKey);
                var currentFrameworkValue = rkFrameworkv4DesiredVersion.GetValue("Release");

                InstallerLog.WriteToLogFile(OSVersionInfo.SystemInformation(), InstallerLog.LogFileName);
                InstallerLog.WriteToLogFile("Local Framework : " + currentFrameworkValue, InstallerLog.LogFileName);
                InstallerLog.WriteToLogFile("Server Framework : " + desiredFrameworkValue, InstallerLog.LogFileName);

                // The (int) cast works because a REG_DWORD value comes back as a boxed Int32.
                if ((int)currentFrameworkValue >= desiredFrameworkValue)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetFrameworkValue : Exception - " + ex, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (rkFrameworkv4DesiredVersion != null)
                {
                    rkFrameworkv4DesiredVersion.Dispose();
                }
            }
        }

        #endregion

        #region Windows 7

        /// <summary>
        /// Unpins the app's executable from the taskbar only when OSVersionInfo.Name equals exactly
        /// 'Windows 7'. The log line is written whatever PinToTaskBar returns.
        /// </summary>
        public static void UnpinFromWindows7()
        {
            string appPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "Telritor", "Telritor.exe");
            string osName = OSVersionInfo.Name;
            if (osName.Equals("Windows 7"))
            {
                PinToTaskBar(appPath, false);
                InstallerLog.WriteToLogFile(@"InstallTask : Unpin from Taskbar in Windows 7", InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Pin/unpin a file to the taskbar.
        /// </summary>
        public static bool PinToTaskBar(string appPath, bool pin, bool isCheckOnly = false)
        {
            try
            {
                if (!File.Exists(appPath))
                {
                    return false;
                }

                // Shell.Application is a COM object used late-bound through dynamic; the file's
                // context-menu verbs are then searched by display text.
                dynamic shellApp = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));

                var folder = shellApp.NameSpace(Path.GetDirectoryName(appPath));
                var item = folder.ParseName(Path.GetFileName(appPath));

                string actionString = pin ? "pin to taskbar" : "unpin from taskbar";

                var verbs = item.Verbs();
                for (var i = 0; i < verbs.Count(); i++)
                {
                    var verb = verbs.Item(i);

                    // Verb names carry & accelerators, so 'Pin to Tas&kbar' becomes 'pin to
                    // taskbar'. The comparison is against English text, so when the shell offers
                    // other verb names nothing matches and false is returned.
                    string verbName = verb.Name.Replace("&", string.Empty).ToLower();

                    if (verbName.Equals(actionString))
                    {
                        // isCheckOnly reports that the verb is offered without invoking it.
                        if (isCheckOnly)
                        {
                            return true;
                        }
                        verb.DoIt();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Get app(WB) running information

        /// <summary>
        /// Returns the Roaming folder, the parent of the product folder, for each user whose
        /// product folder holds currentuser.da, in Users-folder order. The presence of that file is
        /// taken as a sign that the app may be running for that user.
        /// </summary>
        public static List<string> GetRunningAppUserPathList()
        {
            List<string> getRunningAppUserPathList = new List<string>();

            List<string> usersFolderList = GetUsersTelritorDirectoryList();
            foreach (var userDir in usersFolderList)
            {
                if (!string.IsNullOrEmpty(userDir))
                {
                    var wbfileLocation = Path.Combine(userDir, "currentuser.da");
                    if (File.Exists(wbfileLocation))
                    {
                        InstallerLog.WriteToLogFile("App may be running at : " + userDir, InstallerLog.LogFileName);
                        // Collects the user's Roaming folder, which GetTargetDirectoryAndNancyPort
                        // takes to find Telritor\currentuser.da.
                        getRunningAppUserPathList.Add(Path.GetDirectoryName(userDir));
                    }
                }
            }
            return getRunningAppUserPathList;
        }
        #endregion

        /// <summary>
        /// Standard dispose pattern: Dispose(true) releases the handle, and SuppressFinalize stops
        /// the finalizer from running afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Wraps IntPtr.Zero with ownsHandle true; disposing it marks the SafeHandle closed.
        /// </summary>
        System.Runtime.InteropServices.SafeHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

        /// <summary>
        /// Only the first call with Disposing true disposes the handle. IsDisposed is set even when
        /// called from the finalizer with false, and any later call then does nothing.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (!IsDisposed)
            {
                if (Disposing)
                {
                    InstallerLog.WriteToLogFile("Disposing In - InstallerHelper", InstallerLog.LogFileName);

                    handle.Dispose();

                    InstallerLog.WriteToLogFile("Disposing Out - InstallerHelper", InstallerLog.LogFileName);
                }
            }
            IsDisposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called; it logs and calls Dispose(false), which leaves
        /// the handle to be finalized on its own.
        /// </summary>
        ~InstallerHelper()
        {
            InstallerLog.WriteToLogFile("~InstallerHelper In", InstallerLog.LogFileName);
            Dispose(false);
            InstallerLog.WriteToLogFile("~InstallerHelper Out", InstallerLog.LogFileName);
        }

        #region Launch app

        /// <summary>
        /// Makes sure the Windows service is running, then starts the app through it. With
        /// credentials, the HTTPS auto-login call is tried first, and its success ends the method.
        /// Otherwise, or if that call fails, custom command 204 is sent when isMinimized and 201
        /// when not. Returns false only when the service is not Running or an exception occurs.
        /// </summary>
        public static bool LaunchTelritorApp(bool isMinimized = false, string credentialsForAutoLaunch = "")
        {
            InstallerLog.WriteToLogFile("LaunchApp " + (string.IsNullOrEmpty(credentialsForAutoLaunch) ? "WithoutCredentials" : "With Credentials"), InstallerLog.LogFileName);

            try
            {
                // StartServiceWithAdmin catches its own errors, so this wait returns after the
                // start attempt, up to 60 seconds, instead of failing; the status check below
                // decides.
                Task task = Task.Factory.StartNew(() =>
                {
                    StartServiceWithAdmin(60);
                });
                // Wait until the task finishes.
                task.Wait();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("LaunchApp1 : " + ex, InstallerLog.LogFileName);
                return false;
            }

            try
            {
                // The status is read once, so a service still StartPending after the wait counts
                // as not running and the launch is refused.
                ServiceController ctl = new ServiceController("Telritor Service");

                if (ctl != null && ctl.Status == ServiceControllerStatus.Running)
                {
                    if (!string.IsNullOrEmpty(credentialsForAutoLaunch))
                    {
                        InstallerLog.WriteToLogFile("Calling Nancy for launching application with credentials.", InstallerLog.LogFileName);
                        bool nancyCallStatus = TelritorServiceForAutoLaunchWithCredentialsNancyCall(credentialsForAutoLaunch);
                        if (nancyCallStatus)
                        {
                            InstallerLog.WriteToLogFile("Able to call Nancy for launching application with credentials.", InstallerLog.LogFileName);
                            return true;
                        }
                    }
                    if (isMinimized)
                    {
                        InstallerLog.WriteToLogFile("Call to service with 204 command", InstallerLog.LogFileName);
                        ctl.ExecuteCommand(204);
                    }
                    else
                    {
                        InstallerLog.WriteToLogFile("Call to service with 201 command", InstallerLog.LogFileName);
                        ctl.ExecuteCommand(201);
                    }
                }
                else
                {
                    if (ctl != null)
                        InstallerLog.WriteToLogFile("Could not launch application as Service status : " + ctl.Status, InstallerLog.LogFileName);
                    else
                        InstallerLog.WriteToLogFile("Could not launch application as services is not started...", InstallerLog.LogFileName);
                    return false;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("LaunchApp2 : " + ex, InstallerLog.LogFileName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get launch parameter of autolaunch info
        /// </summary>
        /// <param name="jsonInfoEncoded"></param>
        /// <returns></returns>
        public static AutoLoginInfo GetLaunchAutoLoginInfo(string jsonInfoEncoded)
        {
            // The argument is decoded twice with DecodeFrom64 and the result is deserialized into
            // AutoLoginInfo. An empty result at any stage, or any decode or JSON error, returns
            // null.
            try
            {
                if (string.IsNullOrEmpty(jsonInfoEncoded))
                {
                    return null;
                }
                string decodedString = EncodingDecodeString.DecodeFrom64(jsonInfoEncoded);
                if (string.IsNullOrEmpty(decodedString))
                {
                    return null;
                }

                string autoLogindecodedString = EncodingDecodeString.DecodeFrom64(decodedString);
                if (string.IsNullOrEmpty(autoLogindecodedString))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<AutoLoginInfo>(autoLogindecodedString);

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetLaunchAutoLoginInfo : Exception - " + ex, InstallerLog.LogFileName);
                return null;
            }
        }

        /// <summary>
        /// Returns the stored value in its original casing, but only when it is yes or no ignoring
        /// case, so 'Yes' comes back as 'Yes'. Any other text, a missing field or credentials that
        /// fail to decode give an empty string, which ExecuteMsi reads as no choice.
        /// </summary>
        public static string IsSeeMyContactsInTelritor(string credentials)
        {
            AutoLoginInfo launchAutoLoginInfo = GetLaunchAutoLoginInfo(credentials);

            if (launchAutoLoginInfo != null && !string.IsNullOrEmpty(launchAutoLoginInfo.IsSeeMyContactsInTelritor))
            {
                string detail = launchAutoLoginInfo.IsSeeMyContactsInTelritor;
                InstallerLog.WriteToLogFile("Received SeeMyContactsIn details : " + detail.ToLower(), InstallerLog.LogFileName);

                if (detail.ToLower().Equals("yes") || detail.ToLower().Equals("no"))
                {
                    return detail;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// shutdown /r /t 0 restarts the machine with no delay; if the command can't be started,
        /// the failure is only logged.
        /// </summary>
        public static void RebootSystem()
        {
            InstallerLog.WriteToLogFile("User had rebooted his computer after installation", InstallerLog.LogFileName);

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true,
                    WorkingDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.System),
                    FileName = "shutdown",
                    Arguments = "/r /t 0"
                });
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("RebootSystem : " + ex, InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Runs the package silently with /quiet /norestart, adds public properties for the chosen
        /// options, waits for exit and returns the process exit code. If the process can't be
        /// started, the code stays 0 and is logged.
        /// </summary>
        internal static int ExecuteMsi(String msiFilePathInTempFolder, bool? isHomePage, bool? isStartupDesktopApp, bool? isStartupTelritorWeb, bool? isAutoImportMailContact, bool isInstallFirstTime, string strSeeMyContactsInTelritor, bool isShownTermsAndConditionScreen)
        {
            int exitCode = 0;
            Process process = null;
            try
            {
                ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = msiFilePathInTempFolder;
                string arguments = " /quiet /norestart ";

                // == true is false for both false and null, so each SetX property is added only
                // when its option is explicitly true.
                if (isHomePage == true && isHomePage != null)
                {
                    arguments += " SetHomePage=\"YES\"";
                }
                if (isStartupDesktopApp == true && isStartupDesktopApp != null)
                {
                    arguments += " SetStartupDesktopApp=\"YES\"";
                }
                if (isStartupTelritorWeb == true && isStartupTelritorWeb != null)
                {
                    arguments += " SetStartupTelritorWeb=\"YES\"";
                }

                // SetAutoImportMailContact is always sent. On a first install, the checkbox value
                // decides YES or NO when no choice came from credentials or the terms screen was
                // shown; otherwise the credential's yes or no is used, and anything else gives
                // IGNORE. For example, a first install with credentials saying 'Yes' and no terms
                // screen adds SetAutoImportMailContact="YES" and SetIsInstallFirstTime="YES".
                if (isInstallFirstTime)
                {
                    // If we are a first time install and this value is not set we need to set this value to Yes or No
                    if (string.IsNullOrEmpty(strSeeMyContactsInTelritor) || isShownTermsAndConditionScreen)
                    {
                        if (isAutoImportMailContact == true && isAutoImportMailContact != null)
                        {
                            arguments += " SetAutoImportMailContact=\"YES\"";
                        }
                        else
                        {
                            arguments += " SetAutoImportMailContact=\"NO\"";
                        }
                    }
                    else if (strSeeMyContactsInTelritor.ToLower().Equals("yes"))
                    {
                        arguments += " SetAutoImportMailContact=\"YES\"";
                    }
                    else if (strSeeMyContactsInTelritor.ToLower().Equals("no"))
                    {
                        arguments += " SetAutoImportMailContact=\"NO\"";
                    }
                    else
                    {
                        arguments += " SetAutoImportMailContact=\"IGNORE\"";
                    }
                }
                else
                {
                    arguments += " SetAutoImportMailContact=\"IGNORE\"";
                }

                if (isInstallFirstTime)
                {
                    arguments += " SetIsInstallFirstTime=\"YES\"";
                }

                InstallerLog.WriteToLogFile("Psi Arguments : " + arguments, InstallerLog.LogFileName);

                psi.Arguments = arguments;
                process = Process.Start(psi);
                process.WaitForExit();
                exitCode = process.ExitCode;

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("ExecuteMsi() Failed. " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }
            InstallerLog.WriteToLogFile("ExecuteMsi(). process.ExitCode : " + exitCode, InstallerLog.LogFileName);
            return exitCode;
        }

        /// <summary>
        /// Starts "Telritor Service" unless it is already Running or StartPending, then waits up to
        /// waitTime seconds. A timeout or any other error is logged and not rethrown.
        /// </summary>
        public static void StartServiceWithAdmin(double waitTime)
        {
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                        // Can set the thread name once only.
                        Thread.CurrentThread.Name = "StartServiceWithAdmin";
                }
                catch { }

                InstallerLog.WriteToLogFile("Starting services - StartServiceWithAdmin - InstallerHelper", InstallerLog.LogFileName);
                ServiceController ctl = new ServiceController("Telritor Service");

                // A service that is StartPending is also left alone, so no wait happens in that
                // case and the caller may still find it starting.
                if (ctl.Status != ServiceControllerStatus.Running && ctl.Status != ServiceControllerStatus.StartPending)
                {
                    // If via Windows 8. It stays on start pending...
                    ctl.Start();
                    ctl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(waitTime));
                }

                InstallerLog.WriteToLogFile("Starting services - StartServiceWithAdmin - InstallerHelper - End", InstallerLog.LogFileName);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("StartServiceWithAdmin : Exception - " + ex, InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Sends the credentials as the launchCredentials query parameter to /launchWithAutoLogin/a
        /// on each port in NANCYPORTS_FOR_WIN_SERVICE in turn. Returns true on the first reply
        /// whose body is exactly success, compared case-sensitively. For example, if 9102 refuses
        /// and 5362 answers success, two requests are made and the result is true. After all six
        /// ports fail or answer something else, the result is false.
        /// </summary>
        public static bool TelritorServiceForAutoLaunchWithCredentialsNancyCall(string credentialsForAutoLaunch)
        {
            string[] nancyPortPool = NANCYPORTS_FOR_WIN_SERVICE;
            int nancyPortTryingCount = 0;

            while (nancyPortTryingCount < nancyPortPool.Count())
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        string downloadedString = string.Empty;
                        // A new WebClient is created for each port, so each request carries a
                        // single launchCredentials entry.
                        client.QueryString.Add("launchCredentials", credentialsForAutoLaunch);
                        if (!string.IsNullOrEmpty(nancyPortPool[nancyPortTryingCount]))
                        {
                            downloadedString = client.DownloadString(@"https://localhost:" + nancyPortPool[nancyPortTryingCount] + @"/launchWithAutoLogin/a");
                        }
                        else
                        {
                            downloadedString = client.DownloadString(@"https://localhost:9102/S/a");
                        }

                        if (downloadedString.Equals("success"))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // A port that refuses or fails moves the search on to the next port.
                }
                nancyPortTryingCount++;
            }
            return false;
        }

        #endregion

        #region ShellExtentsion registration code

        /// <summary>
        /// Unregisters the overlay DLL, then the context-menu DLL, and only then restarts explorer.
        /// ProcessRunner waits for each RegAsm run by default, so explorer restarts after both have
        /// finished.
        /// </summary>
        public static void UnregisterShellAndRestartExp()
        {
            InstallerLog.WriteToLogFile("UnregisterShellAndRestartExp : Started", InstallerLog.LogFileName);
            UnregisterShellIcons();
            UnRegisterContextMenu();
            InstallerHelper.KillExplorer();
            InstallerLog.WriteToLogFile("UnregisterShellAndRestartExp : Ended", InstallerLog.LogFileName);
        }

        /// <summary>
        /// This will unregister the Overlay icons
        /// </summary>
        private static bool UnregisterShellIcons()
        {
            try
            {
                InstallerLog.WriteToLogFile("UnregisterShellIcons : Started", InstallerLog.LogFileName);

                // The DLL path is built under the 32-bit Program Files product folder, and
                // RegisterDll with false runs RegAsm /U on it.
                string shelloverlaydLL = Path.Combine(WB_PROG_FILES, @"DesktopApp.ShellOverlay.dll");
                bool unregStatus = RegisterDll(shelloverlaydLL, false);
                return unregStatus;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("UnregisterShellIcons : Exception - " + ex, InstallerLog.LogFileName);
                return false;
            }
        }
        /// <summary>
        /// This will unregister the context menu
        /// </summary>
        /// <returns></returns>
        private static bool UnRegisterContextMenu()
        {
            try
            {
                // Same unregistration as for the overlay DLL, applied to the context-menu DLL.
                string regdLL = Path.Combine(WB_PROG_FILES, @"DesktopApp.ShellMenu.dll");
                bool unregStatus = RegisterDll(regdLL, false);

                return unregStatus;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("UnRegisterContextMenu : Exception - " + ex, InstallerLog.LogFileName);
                return false;
            }
        }

        /// <summary>
        /// Builds a cmd /C command line from RegAsm in the framework folder, the quoted DLL path,
        /// and /codebase to register or /U to unregister. On a 64-bit OS it looks like /C
        /// &lt;...&gt;\Framework64\&lt;ver&gt;\RegAsm.exe "C:\...\x.dll" /U, and on a 32-bit OS
        /// every Framework64 becomes Framework. The result says whether cmd could be started, not
        /// whether RegAsm succeeded.
        /// </summary>
        private static bool RegisterDll(string dllPath, bool register)
        {
            try
            {
                string dllPathQ = "\"" + dllPath + "\"";

                string cmdArg = "/C " + Path.Combine(GetFrameWorkPath(), "RegAsm.exe") + " " + dllPathQ;

                if (register)
                    cmdArg = cmdArg + " /codebase";
                else
                    cmdArg = cmdArg + " /U";

                // For windows 7
                if (!Environment.Is64BitOperatingSystem)
                    cmdArg = cmdArg.Replace(@"Framework64", @"Framework");

                bool execStatus = ProcessRunner(cmdArg);
                return execStatus;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("RegisterDll : Exception - " + ex, InstallerLog.LogFileName);
                return false;
            }
        }


        /// <summary>
        /// Starts from the runtime directory of the running CLR. On a 64-bit OS, if Framework64 is
        /// not already there, Framework is replaced with Framework64, so ...\Framework\&lt;ver&gt;\
        /// becomes ...\Framework64\&lt;ver&gt;\.
        /// </summary>
        private static string GetFrameWorkPath()
        {
            string frameworkDirectory = RuntimeEnvironment.GetRuntimeDirectory();

            if (Environment.Is64BitOperatingSystem && !frameworkDirectory.Contains("Framework64"))
            {
                frameworkDirectory = frameworkDirectory.Replace(@"Framework", @"Framework64");
            }

            return frameworkDirectory;
        }

        /// <summary>
        /// Starts cmd.exe elevated through the shell's runas verb in a hidden window, optionally
        /// waiting for it. Returns true once the process started, and with wait once it has also
        /// exited, whatever its exit code. A declined elevation prompt or any other start failure
        /// throws and returns false.
        /// </summary>
        private static bool ProcessRunner(string cmdArgument, bool wait = true)
        {
            try
            {
                InstallerLog.WriteToLogFile("\tAdmin Process Starting : " + cmdArgument + " IsWait : " + wait, InstallerLog.LogFileName);

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                //Requires administrator permission
                startInfo.Verb = "runas";

                startInfo.FileName = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), @"cmd.exe");
                startInfo.Arguments = cmdArgument;
                if (wait)
                    Process.Start(startInfo).WaitForExit();
                else
                    Process.Start(startInfo);

                InstallerLog.WriteToLogFile("\tAdmin Process End : " + cmdArgument, InstallerLog.LogFileName);
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("\tProcessRunner1 : Exception - " + ex, InstallerLog.LogFileName);
                return false;
            }
        }

        #endregion

        #region Actual Process Bind SSL

        /// <summary>
        /// Starts ReBindSSL on a thread-pool task and returns at once; the task is not kept.
        /// </summary>
        public static void InstallSslTask()
        {
            Task task = new Task(InstallSSL);
            task.Start();
        }

        public static void InstallSSL()
        {
            ReBindSSL();
        }

        /// <summary>
        /// Repeats up to maxBindSslWithAppRetryCount times: remove the old bindings, registry value
        /// and certificates, create and install a new certificate, then bind it on every installer
        /// port. The loop ends early when binding succeeds or when ProcessRunner2 could not start a
        /// process at all. For example, if the first bind reports a failure and the second
        /// succeeds, two certificates were created, and the second UninstallSSL removed the first.
        /// </summary>
        public static void ReBindSSL()
        {
            InstallerLog.WriteToLogFile("ReBindSSL", InstallerLog.LogFileName);
            string thumbPrint = string.Empty;
            bool isProcessExecuted = true;

            #region bind Ssl Logic (v2)

            for (int certBindRetry = 0; certBindRetry < maxBindSslWithAppRetryCount; certBindRetry++)
            {
                // UninstallSSL must run before the new certificate is made, because it reads and
                // deletes the registry thumbprint that GenerateAndInstallCertV3 then writes for
                // the new one.
                UninstallSSL();

                GenerateAndInstallCertV3();

                bool IsCertBindSuccessfull = AddSslcertUrlaclBinding(ref isProcessExecuted);

                InstallerLog.WriteToLogFile("ReBindSSL\n certBindRetry = " + certBindRetry + " IsCertBindSuccessfull: " + IsCertBindSuccessfull + "\n", InstallerLog.LogFileName);

                if (!isProcessExecuted)
                {
                    break;
                }
                else if (IsCertBindSuccessfull)
                {
                    break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Creates the certificate through CryptContext, then installs it with the same steps
        /// GenerateAndInstallCertV3 uses after creation.
        /// </summary>
        private static void GenerateAndInstallCert()
        {
            try
            {
                InstallerLog.WriteToLogFile("GenerateAndInstallCert", InstallerLog.LogFileName);

                X509Certificate2 cert = GenerateCert();

                if (cert == null)
                {
                    InstallerLog.WriteToLogFile("Could not generate runtime certificate.", InstallerLog.LogFileName);
                    return;
                }

                // Add to store
                // Create pfx certificate
                byte[] data = cert.Export(X509ContentType.Pfx);
                // Same PFX round-trip as in GenerateAndInstallCertV3, which puts the private key
                // in the machine key store.
                cert = new X509Certificate2(data, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                cert.FriendlyName = "TelritorInstaller";

                X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                AddCertToStore(root, cert);
                // The thumbprint recorded here is what AddSslcertUrlaclBinding binds and what
                // UninstallSSL later removes.
                SetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY, cert.Thumbprint, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GenerateAndInstallCert : " + ex, InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Creates the certificate with BouncyCastle; this is the variant ReBindSSL calls. Errors
        /// anywhere, including in GenerateSelfSignedCertificate, which has no handler of its own,
        /// are logged here, and the registry value is then not written.
        /// </summary>
        private static void GenerateAndInstallCertV3()
        {
            try
            {
                InstallerLog.WriteToLogFile("GenerateAndInstallCert", InstallerLog.LogFileName);

                X509Certificate2 cert = GenerateSelfSignedCertificate("cn=localhost", "cn=localhost");

                if (cert == null)
                {
                    InstallerLog.WriteToLogFile("Could not generate runtime certificate.", InstallerLog.LogFileName);
                    return;
                }

                // Add to store
                // Create pfx certificate
                byte[] data = cert.Export(X509ContentType.Pfx);
                // The PFX round-trip re-imports the key with MachineKeySet and PersistKeySet, so
                // the private key is placed in the machine key store and kept after this object is
                // gone. The re-imported certificate is the one added to the LocalMachine Root
                // store.
                cert = new X509Certificate2(data, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

                // FindAndRemoveCertificatesByFriendlyName matches this name later, so leftover
                // certificates without a recorded thumbprint are removed as well.
                cert.FriendlyName = "TelritorInstaller";

                X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                AddCertToStore(root, cert);
                SetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY, cert.Thumbprint, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GenerateAndInstallCert : " + ex, InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Opens the store read-write, adds the certificate and closes it. Returns false for a null
        /// store or when Open or Add throws.
        /// </summary>
        public static bool AddCertToStore(X509Store store, X509Certificate2 cert)
        {
            try
            {
                if (store == null)
                {
                    return false;
                }

                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("AddCertToStore : " + ex, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
            return true;
        }

        #region remove cert
        /// <summary>
        /// Removes the certificates with the given thumbprint from the local machine store.
        /// </summary>
        /// <param name="storeName"></param>
        /// <param name="thumbprint">Registry thumbprint store uses -(dash) as spacer eg: 17-a7-ca-5b but actual thumbprint uses 17a7ca5b. regex esp = [^\da-zA-z]</param>
        /// <returns></returns>
        public static bool FindAndRemoveCertificatesByThumbPrint(StoreName storeName, string thumbprint)
        {
            X509Store store = null;

            try
            {
                thumbprint = Regex.Replace(thumbprint, @"[^\da-zA-z]", string.Empty).ToUpper();

                store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                // findValid is false, so expired or untrusted certificates are matched too.
                X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, /*findValid*/ false);
                // No match counts as success, so UninstallSSL treats a certificate that is already
                // gone the same as one it removed.
                if (certs.Count == 0)
                {
                    return true;
                }
                store.RemoveRange(certs);
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("FindAndRemoveCertificatesByThumbPrint() : " + ex, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Removes every certificate in the given LocalMachine store whose FriendlyName equals the
        /// argument exactly, compared case-sensitively. The loop runs over the Certificates
        /// collection fetched once before any removal starts.
        /// </summary>
        public static bool FindAndRemoveCertificatesByFriendlyName(StoreName storeName, string friendlyName)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certs = store.Certificates;

                foreach (X509Certificate2 storeCert in certs)
                {
                    if (storeCert.FriendlyName == friendlyName)
                    {
                        store.Remove(storeCert);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("FindAndRemoveCertificatesByFriendlyName() : " + ex, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// The certificate is valid from three days before today's local date to twenty years after
        /// that date, with a 4096-bit exportable key. Any failure is logged, and null is returned.
        /// </summary>
        private static X509Certificate2 GenerateCert()
        {
            X509Certificate2 outCert = null;

            try
            {
                //Create new Selfsigned-Certificate
                DateTime now = DateTime.Today;
                SelfSignedCertProperties properties = new SelfSignedCertProperties
                {
                    Name = new X500DistinguishedName("cn=localhost"),

                    ValidFrom = now.AddDays(-3),

                    ValidTo = now.AddYears(20),
                    KeyBitLength = 4096,
                    IsPrivateKeyExportable = true
                };

                using (CryptContext ctx = new CryptContext())
                {
                    outCert = ctx.CreateSelfSignedCertificate(properties);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GenerateCert : " + ex, InstallerLog.LogFileName);
            }

            return outCert;
        }

        /// <summary>
        /// This is using Bouncy library
        /// </summary>
        /// <param name="subjectName"></param>
        /// <param name="issuerName"></param>
        /// <returns></returns>
        public static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName)
        {
            // Generating Random Numbers
            CryptoApiRandomGenerator randomGenerator = new CryptoApiRandomGenerator();
            // One SecureRandom seeded from the Windows crypto API feeds the serial number, the key
            // generation and the signing.
            SecureRandom random = new SecureRandom(randomGenerator);
            // The Certificate Generator
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
            // Serial Number
            BigInteger serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            // The serial number is a random integer between 1 and Int64.MaxValue.
            certificateGenerator.SetSerialNumber(serialNumber);
            // Signature Algorithm

            string signatureAlgorithm = "SHA256WithRSA";
            certificateGenerator.SetSignatureAlgorithm(signatureAlgorithm);
            // Issuer and Subject Name
            Org.BouncyCastle.Asn1.X509.X509Name subjectDN = new Org.BouncyCastle.Asn1.X509.X509Name(subjectName);
            Org.BouncyCastle.Asn1.X509.X509Name issuerDN = new Org.BouncyCastle.Asn1.X509.X509Name(issuerName);
            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);
            // Valid For
            DateTime notBefore = DateTime.UtcNow.Date.AddDays(-3);
            // For a certificate created on day D at any hour, validity runs from D minus 3 days at
            // 00:00 UTC to the same calendar day twenty years later.
            DateTime notAfter = notBefore.AddYears(20);

            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notAfter);
            // Subject Public Key
            KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(random, 4096);
            RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            // Generating a 4096-bit RSA pair can take noticeable time, and this call blocks until
            // it is done.
            AsymmetricCipherKeyPair subjectKeyPair = keyPairGenerator.GenerateKeyPair();

            certificateGenerator.SetPublicKey(subjectKeyPair.Public);
            // Adding SAN so chrome accepts the host name ( error : net::ERR_CERT_COMMON_NAME_INVALID).
            GeneralNames subjectAltName = new GeneralNames(new GeneralName(GeneralName.DnsName, "localhost"));
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName.Id, false, subjectAltName);

            // self-sign to generate the certificate
            Org.BouncyCastle.X509.X509Certificate bouncyCertificate = certificateGenerator.Generate(subjectKeyPair.Private, random);

            // Let's now convert our self-signed certificate to a .NET X509Certificate2 certificate.

            PrivateKeyInfo privateKeyInfo = PKCS.PrivateKeyInfoFactory.CreatePrivateKeyInfo(subjectKeyPair.Private);

            // Bouncy Castle Certificate (.der)
            var cert = new X509Certificate2(bouncyCertificate.GetEncoded());

            // Create private key information

            Org.BouncyCastle.Asn1.Asn1Sequence seq = (Org.BouncyCastle.Asn1.Asn1Sequence)Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(privateKeyInfo.ParsePrivateKey().GetDerEncoded());
            // The private key goes from PrivateKeyInfo to its DER RSAPrivateKey sequence, then to
            // CRT parameters, which DotNetUtilities.ToRSA turns into a .NET RSA object attached to
            // the certificate. The caller's PFX export relies on this key being attached.
            var rsa = RsaPrivateKeyStructure.GetInstance(seq);
            var rsaparams = new RsaPrivateCrtKeyParameters(
                rsa.Modulus, rsa.PublicExponent, rsa.PrivateExponent, rsa.Prime1, rsa.Prime2, rsa.Exponent1, rsa.Exponent2, rsa.Coefficient);

            cert.PrivateKey = DotNetUtilities.ToRSA(rsaparams);

            return cert;
        }

        /// <summary>
        /// Reads the recorded thumbprint, strips separators, uppercases it and returns the first
        /// match in LocalMachine Root, or null when nothing matches or an error is logged.
        /// </summary>
        public static X509Certificate2 GetCertificteFromStore()
        {
            X509Certificate2 cert = null;
            X509Store store = null;
            try
            {
                string thumbprint = GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY);
                thumbprint = Regex.Replace(thumbprint, @"[^\da-zA-z]", string.Empty).ToUpper();

                store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (certs != null && certs.Count > 0)
                {
                    cert = certs[0];
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GetCertificteFromStore : " + ex, InstallerLog.LogFileName);
            }
            finally
            {
                store.Close();
            }

            return cert;
        }

        public static bool AddSslcertUrlaclBinding(ref bool isProcessExecuted)
        {
            bool isSuccess = true;

            string thumbPrint = GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY);
            try
            {
                if (string.IsNullOrEmpty(thumbPrint))
                {
                    InstallerLog.WriteToLogFile("AddSslcertUrlaclBinding : thumbPrint not found", InstallerLog.LogFileName);
                    return false;
                }

                string nancyPort = string.Empty;

                for (int i = 0; i < InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER.Length; i++)
                {
                    nancyPort = InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER[i];
                    string url = "\"https://localhost:" + nancyPort + "/\"";
                    string ipPort = "\"0.0.0.0:" + nancyPort + "\"";

                    // The urlacl result is not checked, so a reservation that already exists does
                    // not stop the loop.
                    ProcessRunner(@"/C netsh http add urlacl url=" + url + " user=Everyone", true);
                    // ProcessRunner2 captures the command's output, which is how a netsh failure
                    // is noticed here; it sets isProcessExecuted to false only when cmd could not
                    // be run.
                    var addSslCertResult = ProcessRunner2(@"/C netsh http add sslcert ipport=" + ipPort + " certhash=" + thumbPrint + " appid=" + CA_APPID + " certstorename=Root", ref isProcessExecuted);
                    if (!isProcessExecuted)
                    {
                        InstallerLog.WriteToLogFile("Could not execute the ProcessRunner2", InstallerLog.LogFileName);
                        isSuccess = false;
                        break;
                    }
                    else if (addSslCertResult.IsSuccess && !string.IsNullOrEmpty(addSslCertResult.StandardOutput) && addSslCertResult.StandardOutput.Contains("SSL Certificate add failed, Error:"))
                    {
                        InstallerLog.WriteToLogFile("AddSslcertUrlaclBinding()\n Fail to bind app with certificate = " + addSslCertResult.StandardOutput, InstallerLog.LogFileName);
                        isSuccess = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception inside the loop is logged, and the method returns whatever
                // isSuccess held at that point.
                InstallerLog.WriteToLogFile("Exception in AddSslcertUrlaclBinding : " + ex, InstallerLog.LogFileName);
            }

            return isSuccess;
        }

        /// <summary>
        /// Deletes the URL reservation and the SSL binding for each installer port. A port with
        /// neither just makes netsh fail, which ProcessRunner does not report, so every port is
        /// attempted.
        /// </summary>
        public static void DeleteSslcertUrlaclBinding()
        {
            string nancyPort = string.Empty;

            for (int i = 0; i < InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER.Length; i++)
            {
                try
                {
                    nancyPort = InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER[i];
                    string url = "\"https://localhost:" + nancyPort + "/\"";
                    string ipPort = "\"0.0.0.0:" + nancyPort + "\"";

                    ProcessRunner(@"/C netsh http delete urlacl url=" + url, true);
                    ProcessRunner(@"/C netsh http delete sslcert ipport=" + ipPort, true);
                }
                catch (Exception ex)
                {
                    InstallerLog.WriteToLogFile("DeleteSslcertUrlaclBinding : " + ex, InstallerLog.LogFileName);
                }
            }
        }

        /// <summary>
        /// The thumbprint is read before DeleteRegistry removes it, because the certificate removal
        /// needs it afterwards. Removal by friendly name follows regardless, which catches
        /// certificates whose thumbprint was never recorded or was overwritten.
        /// </summary>
        public static void UninstallSSL()
        {
            InstallerLog.WriteToLogFile("UninstallSSL Started", InstallerLog.LogFileName);

            string thumbPrint = GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY);
            DeleteSslcertUrlaclBinding();
            DeleteRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Telritor", REG_WB_CERT_KEY);
            if (!string.IsNullOrEmpty(thumbPrint))
            {
                FindAndRemoveCertificatesByThumbPrint(StoreName.Root, thumbPrint);
            }
            FindAndRemoveCertificatesByFriendlyName(StoreName.Root, "TelritorInstaller");

            InstallerLog.WriteToLogFile("UninstallSSL Ended", InstallerLog.LogFileName);
        }

        /// <summary>
        /// Result of one ProcessRunner2 run. IsSuccess means the process started and exited, not
        /// that the command inside it succeeded; both text properties start as empty strings, not
        /// null.
        /// </summary>
        public class ProcessRunnnerResult
        {
            private string standartOutput = string.Empty;
            private string standardError = string.Empty;

            public string StandardOutput { get { return standartOutput; } set { standartOutput = value; } }

            public string StandardError { get { return standardError; } set { standardError = value; } }

            public bool IsSuccess { get; set; }
        }

        /// <summary>
        /// Runs cmd with the argument and reads standard output, then standard error, to the end
        /// before waiting for exit. The ref flag is set only to false, and only here, on a start or
        /// read exception; callers use it to stop retrying. On success it is left as the caller
        /// passed it.
        /// </summary>
        private static ProcessRunnnerResult ProcessRunner2(string cmdArgument, ref bool isProcessExecuted)
        {
            ProcessRunnnerResult result = new ProcessRunnnerResult();

            try
            {
                InstallerLog.WriteToLogFile("\t\tAdmin Process2 Starting : " + cmdArgument, InstallerLog.LogFileName);

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                // Redirecting the standard streams requires UseShellExecute to be false.
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                //Requires administrator permission
                startInfo.Verb = "runas";

                startInfo.FileName = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), @"cmd.exe");
                startInfo.Arguments = cmdArgument;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;

                Process process = Process.Start(startInfo);
                result.StandardOutput = process.StandardOutput.ReadToEnd();
                result.StandardError = process.StandardError.ReadToEnd();

                process.WaitForExit();
                process.Dispose();

                result.IsSuccess = true;

                InstallerLog.WriteToLogFile("\t\tAdmin Process2 End : " + cmdArgument + " result.IsSuccess : " + result.IsSuccess, InstallerLog.LogFileName);
            }
            catch (Exception ex)
            {
                isProcessExecuted = false;
                result.IsSuccess = false;
                result.StandardError = ex.Message;
                InstallerLog.WriteToLogFile("\t\tProcessRunner2 : " + ex, InstallerLog.LogFileName);
            }

            return result;
        }

        /// <summary>
        /// Opens the hive in the native view, 64-bit on a 64-bit OS so there is no WOW6432Node
        /// redirect, and returns the value's ToString. A missing key gives an empty string
        /// directly. A missing value makes GetValue return null, and the resulting ToString
        /// exception is caught, logged and also turned into an empty string.
        /// </summary>
        private static string GetRegistryValue(RegistryHive registryHive, string key, string subkey)
        {
            RegistryKey regHive = null;
            RegistryKey regKey = null;

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
                }
                regKey = regHive.OpenSubKey(key, false);
                if (regKey == null)
                {
                    return string.Empty;
                }
                return regKey.GetValue(subkey).ToString();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetRegistryValue : " + ex + " key : " + key + " subkey : " + subkey, InstallerLog.LogFileName);
                return string.Empty;
            }
            finally
            {
                if (regHive != null)
                {
                    regHive.Dispose();
                }
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes in the same native view as GetRegistryValue, so both use the same key, and
        /// creates the key when it does not exist. Only the String and DWord kinds write anything;
        /// any other kind returns true without writing.
        /// </summary>
        private static bool SetRegistryValue(RegistryHive registryHive, string key, string subkey, string value, RegistryValueKind regType = RegistryValueKind.String)
        {
            RegistryKey regHive = null;
            RegistryKey regKey = null;
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
                }
                regKey = regHive.OpenSubKey(key, true);
                if (regKey == null)
                {
                    regKey = regHive.CreateSubKey(key);
                }

                if (regType == RegistryValueKind.String)
                {
                    regKey.SetValue(subkey, value);
                }
                else if (regType == RegistryValueKind.DWord)
                {
                    regKey.SetValue(subkey, value, RegistryValueKind.DWord);
                }

                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("SetRegistryValue : " + ex + " Key : " + key + " Subkey : " + subkey + " Value : " + value, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (regHive != null)
                {
                    regHive.Dispose();
                }
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes one value. A missing key returns true, while a missing value makes DeleteValue
        /// throw, which is logged and returns false; UninstallSSL ignores the result either way.
        /// </summary>
        private static bool DeleteRegistry(RegistryHive registryHive, string key, string subkey)
        {
            RegistryKey regHive = null;
            RegistryKey regKey = null;
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
                }
                regKey = regHive.OpenSubKey(key, true);
                if (regKey != null)
                {
                    regKey.DeleteValue(subkey);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DeleteRegistry : " + ex + " Key : " + key + " Subkey : " + subkey, InstallerLog.LogFileName);
                return false;
            }
            finally
            {
                if (regHive != null)
                {
                    regHive.Dispose();
                }
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
            return true;
        }
        #endregion
    }
}
