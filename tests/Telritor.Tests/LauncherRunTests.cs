using System;
using System.Diagnostics;
using System.IO;
using Telritor.Helpers;
using Xunit;

namespace Telritor.Tests
{
    public class LauncherRunTests
    {
        /// <summary>
        /// The launcher's encrypted log holds this line once for some second of the run; the lines
        /// are compared encrypted, as the launcher writes them.
        /// </summary>
        private static bool LogHasLine(string text, DateTime from, DateTime to)
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telritor", "WBInstallerLog_" + DateTime.Now.ToString("dd_MM_yyyy") + ".txt");
            string log = File.ReadAllText(logFile);
            LogEncryptor encryptor = new LogEncryptor();
            for (DateTime second = from.AddSeconds(-1); second <= to.AddSeconds(1); second = second.AddSeconds(1))
            {
                if (log.Contains(encryptor.Encrypt(second.ToString() + " : " + text)))
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void SchedulerRun_UnpacksRunsAndRemovesTheInstaller()
        {
            string launcherDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string installerTemp = Path.Combine(launcherDirectory, "InstallerTemp");
            DateTime start = DateTime.Now;

            using (Process launcher = Process.Start(new ProcessStartInfo("mono", "Telritor-Win-Installer.exe scheduler abc")
            {
                WorkingDirectory = launcherDirectory,
                UseShellExecute = false
            }))
            {
                Assert.True(launcher.WaitForExit(120000));
                Assert.Equal(0, launcher.ExitCode);
            }

            // InstallerTemp is removed only after the installer was started and has exited.
            Assert.False(Directory.Exists(installerTemp));
            Assert.True(LogHasLine("Creating process for filename : " + Path.Combine(installerTemp, "DesktopApp-Installer.exe"), start, DateTime.Now));
            Assert.True(LogHasLine("Argument to Installer App : scheduler abc", start, DateTime.Now));
        }
    }
}
