/*
 * Runs the installer as a single WPF process. Main claims a single-instance identifier: a second
 * launch only logs and exits, while the first builds App and runs it. OnStartup checks for the
 * required framework and reads the command line to decide whether this is a scheduler run. It then
 * loads the embedded helper assemblies, hooks AssemblyResolve so they can be found, and shows
 * InstallerWindow modally. The static InstallerWindow.IsRunByScheduler flag is shared state that
 * the error paths read to decide whether to show a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using Telritor.Installer;
using Telritor.Helpers;
using System.Security.Principal;
using System.Collections;

namespace Telritor.Installer
{
    public partial class App : Application, Microsoft.Shell.ISingleInstanceApp
    {
        /// <summary>
        /// Identifier handed to SingleInstance to tell whether another installer process already
        /// holds it.
        /// </summary>
        private const string WBInstallerUnique = "4E17F2A0-F42A-45C1-9B1B-BFD4DA2881D9";
        
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Returns false when another process has already claimed the identifier; this
                // process then exits with code 0 without ever creating App.
                if (Microsoft.Shell.SingleInstance<App>.InitializeAsFirstInstance(WBInstallerUnique))
                {
                    var application = new App();
                    application.Run();
                    InstallerLog.WriteToLogFile("Closing the app after run.", "");
                    // Cleanup runs only after Run returns normally; if Run throws, the catch below
                    // logs and exits instead.
                    Microsoft.Shell.SingleInstance<App>.Cleanup();
                }
                else
                {
                    InstallerLog.WriteToLogFile("An instance of the app is already running.", "");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Main : Exception - " + ex, "");
                // Any exception here ends the process with exit code 0, the same code as a
                // duplicate-instance exit.
                Environment.Exit(0);
            }
        }

        public App()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("App : Exception - " + ex, "");
                // The error dialog appears only when IsRunByScheduler is not set; either way the
                // process then exits with code 0.
                if (!InstallerWindow.IsRunByScheduler)
                {
                    DialogService.WBDialogs.Show(null, "Error occurred while installing application.", "Installation error", DialogService.WBDialogType.OK, DialogService.WBDialogImageType.Error);
                }
                Environment.Exit(0);
            }         
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {

            // Activate alone may not raise the window, so Topmost is set true and then false to
            // bring it to the front without leaving it pinned there.
            if (App.Current.MainWindow != null && App.Current.MainWindow.IsLoaded)
            {
                App.Current.MainWindow.Activate();
                App.Current.MainWindow.Topmost = true;
                App.Current.MainWindow.Topmost = false;
                App.Current.MainWindow.Focus();
            }
            // Always reports the signal as handled, even when no window is loaded.
            return true;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // If the framework check in InstallerHelper fails, the process exits before any
            // installer window is created.
            if(!InstallerHelper.GetFramworkValue())
            {
                InstallerLog.WriteToLogFile("Required framework does not exists.", "");
                DialogService.WBDialogs.Show(null, "Please install Microsoft .NET Framework 4.5 or higher to install Telritor.", "Information", DialogService.WBDialogType.OK, DialogService.WBDialogImageType.Information);
                Environment.Exit(0);
                return;
            }
            // GetCommandLineArgs puts the executable path at index 0, so the first real argument
            // is commands[1]; for example "setup.exe scheduler ABC" gives three entries and stores
            // "ABC" as the hash.
            var commands = Environment.GetCommandLineArgs();
            InstallerWindow.IsAutoImportFeatureEnabled = true;
            var installObj = new InstallerWindow();

            if(commands.Length >= 2 && commands[1] == "scheduler")
            {
                InstallerLog.WriteToLogFile("Scheduler run task", "");
                installObj.WindowState = WindowState.Minimized;
                InstallerWindow.IsRunByScheduler = true;
                // A hash is taken only when exactly one argument follows "scheduler"; with more
                // arguments MsiFileHashFromArgs stays unset.
                if (commands.Length == 3)
                {
                    InstallerWindow.MsiFileHashFromArgs = commands[2];
                    InstallerLog.WriteToLogFile("Received Hash from arguments : " + InstallerWindow.MsiFileHashFromArgs, "");
                }
            }
            // Embedded assemblies are registered before the resolver is attached and before the
            // window opens, so any later failed bind can be answered from the dictionary.
            LoadEmbeddedAssemblies();

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // ShowDialog blocks OnStartup until the installer window closes.
            installObj.ShowDialog();
        }
        public static void LoadEmbeddedAssemblies()
        {
            EmbeddedAssembly.Load("Telritor.Installer.EmbeddedDll.Interop.NetFwTypeLib.dll", "Interop.NetFwTypeLib.dll");
            EmbeddedAssembly.Load("Telritor.Installer.EmbeddedDll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll");
            EmbeddedAssembly.Load("Telritor.Installer.EmbeddedDll.Newtonsoft.Json.dll", "Newtonsoft.Json.dll");
            
        }
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //This handler is called only when the common language runtime tries to bind to the assembly and fails.
            try
            {
                //Return the loaded assembly.
                return EmbeddedAssembly.Get(args.Name);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CurrentDomain_AssemblyResolve : Exception - " + ex, "");
                if (!InstallerWindow.IsRunByScheduler)
                {
                    DialogService.WBDialogs.Show(null, "Error occurred while installing application.", "Installation error", DialogService.WBDialogType.OK, DialogService.WBDialogImageType.Error);
                }
                // Returning null lets the runtime report its normal load failure after the error
                // has been logged.
                return null;
            }                        
        }
    }
}
