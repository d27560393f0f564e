/*
 * Starts the installer, logs each run, and decides from the command line and the running location
 * whether this is a scheduler run. A scheduler run goes straight to extraction. Any other run
 * first checks the operating system. It then repeatedly shows a progress dialog on a background
 * thread until the framework check passes, and only then installs. Main and
 * ShowDotNetInstallingScreen share mInstallingRequirementsThread: it is created and started in one
 * and joined in the other. InstallApplication loads the embedded zip library and hooks assembly
 * resolution before extraction starts.
 */
using System.Threading;
using System;
using System.Windows.Forms;
using Telritor.Helpers;
using Telritor.Solution;
using System.Reflection;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Telritor.InstallerWrapper
{
    static class Program
    {
        /// <summary>
        /// Set by ShowDotNetInstallingScreen and joined by Main, so it must be assigned before Main
        /// calls Join.
        /// </summary>
        static Thread mInstallingRequirementsThread;

        [STAThread]
        static void Main()
        {
            try
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Only logs the exception; it does not keep the process from terminating.
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                InstallerLog.WriteToLogFile("\r\n\r\nStarting Installation", "");
                string[] args = Environment.GetCommandLineArgs();
                string argument = string.Empty;
                string opsArgument = string.Empty;
                bool isRunningSchulder = false;
                InstallerLog.WriteToLogFile("args.Length :: " + args.Length, "");
                // args[0] is the executable path, so args[1] is the first user argument.
                if (args.Length >= 2)
                {
                    InstallerLog.WriteToLogFile("Argument :: " + args[1], "");
                }
                // Task removal happens only with exactly one user argument. A run with "OnStartup"
                // removes the task and then continues down the normal, non-scheduler path.
                if (args.Length == 2)
                {
                    if (args[1] == "OnStartup" || args[1] == InstallerWrapperHelper.startupTaskArgument)
                    {
                        InstallerLog.WriteToLogFile("Removing startup installer task from scheduler - " + args[1], "");
                        InstallerWrapperHelper.RemoveTaskFromSchedulerForStartup();
                    }
                }
                // A third argument is kept only when there are exactly three entries. For example,
                // "scheduler X" gives arguments "scheduler X", while four or more entries drop
                // everything after "scheduler".
                if (args.Length >= 2 && args[1] == "scheduler")
                {
                    argument = args[1];
                    if (args.Length == 3)
                    {
                        opsArgument = args[2];
                    }
                    isRunningSchulder = true;
                }
                else
                {
                    var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telritor");
                    var currentDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location);
                    var tempFolder = Path.Combine(appData, "temp");
                    // A copy running from under ApplicationData\Telritor\temp is treated as a
                    // scheduler run even when no argument was given.
                    if (currentDirectory.StartsWith(tempFolder))
                    {
                        argument = "scheduler";
                        isRunningSchulder = true;
                        InstallerLog.WriteToLogFile("Running from temp folder", "");
                    }
                    InstallerLog.WriteToLogFile("argument :: " + argument + " path : " + tempFolder, "");

                }
                // Trim removes the trailing space when opsArgument is empty, so "scheduler "
                // becomes "scheduler", and two empty values give "".
                string arguments = (argument + " " + opsArgument).Trim(); ;
                // Scheduler runs skip the OS and framework checks, and they do not write the
                // "Installation Ended" log line.
                if (isRunningSchulder)
                {
                    InstallApplication(arguments);
                }
                else
                {
                    bool isVersionFound = false;
                    string message = string.Empty;
                    bool supported = OSVersionInfo.IsTelritorSupportedOperatingSystem(ref isVersionFound, ref message);
                    InstallerLog.WriteToLogFile(message, "");
                    if (supported == true)
                    {
                        // Each pass starts a new dialog thread and blocks until that dialog
                        // closes, then checks again. The loop does not end while the check keeps
                        // returning false.
                        while (!InstallerWrapperHelper.GetFramworkValue())
                        {
                            ShowDotNetInstallingScreen();
                            mInstallingRequirementsThread.Join();
                        }
                        InstallApplication(arguments);
                    }
                    else
                    {
                        frmError frmerror = new frmError(false);
                        frmerror.ShowDialog();
                    }
                    InstallerLog.WriteToLogFile("\r\n\r\nInstallation Ended", "");
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in Wrapper main : " + ex, "");
            }
        }

        /// <summary>
        /// Answers resolve requests from the embedded assemblies. When that lookup throws, the
        /// exception is logged and null is returned, so the runtime continues with its normal
        /// failure handling.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            try
            {
                return EmbeddedAssembly.Get(args.Name);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in CurrentDomain_AssemblyResolve" + ex, "");
                return null;
            }
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            InstallerLog.WriteToLogFile("OnUnhandledException" + e + " Args : " + args + " sender : " + sender, "");
        }

        private static void ShowDotNetInstallingScreen()
        {
            mInstallingRequirementsThread = new System.Threading.Thread(() =>
            {
                ShowDotNetInstallingScreenThread();
            });
            // WinForms dialogs need an STA thread. IsBackground means this thread does not keep
            // the process alive on its own.
            mInstallingRequirementsThread.SetApartmentState(System.Threading.ApartmentState.STA);
            mInstallingRequirementsThread.IsBackground = true;
            mInstallingRequirementsThread.Start();
        }

        private static void ShowDotNetInstallingScreenThread()
        {
            // Switches the form to a progress layout: the progress bar and download image are
            // shown, and the link and the other images are hidden. ShowDialog blocks this thread
            // until the form closes, which is what Main's Join waits for.
            frmError myError = new frmError(true);
            myError.progressBar1.Visible = true;
            myError.lnkDownload.Visible = false;
            myError.downloadPictureBox.Visible = true;
            myError.installPictureBox.Visible = false;
            myError.errorPictureBox.Visible = false;

            myError.ShowDialog();
        }

        private static void InstallApplication(string argument)
        {
            // The library is loaded and the resolver attached before ExtractAndRun, so any resolve
            // request raised during extraction can be answered from the embedded copy.
            EmbeddedAssembly.Load("Telritor.InstallerWrapper.ICSharpCode.SharpZipLib.dll", "ICSharpCode.SharpZipLib.dll");
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            InstallerWrapperHelper.ExtractAndRun(argument);
            InstallerLog.WriteToLogFile("\r\n\r\nInstallApplication Ended", "");
            return;
        }

    }
}
