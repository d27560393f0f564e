/*
 * Runs the launcher under mono inside strace to check its scheduler path. The launcher must start
 * DesktopApp-Installer.exe from InstallerTemp, in its own directory, with the same arguments. It
 * must then remove InstallerTemp once that installer has exited. The test needs strace and mono on
 * the machine.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telritor.Tests
{
    public class LauncherRunTests
    {
        [Fact]
        public void SchedulerRun_UnpacksRunsWithTheArgumentsAndRemovesTheInstaller()
        {
            string launcherDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string installerTemp = Path.Combine(launcherDirectory, "InstallerTemp");
            // A unique name keeps parallel or repeated runs from sharing a trace file.
            string trace = Path.Combine(Path.GetTempPath(), "TelritorLauncher" + Guid.NewGuid().ToString("N") + ".trace");
            try
            {
                // strace records the programs the launcher starts, with their arguments.
                using (Process launcher = Process.Start(new ProcessStartInfo("strace", "-f -qq -s 1024 -e trace=execve -o \"" + trace + "\" mono Telritor-Win-Installer.exe scheduler abc")
                {
                    WorkingDirectory = launcherDirectory,
                    UseShellExecute = false
                }))
                {
                    // -f follows child processes, -e trace=execve records only program starts, and
                    // -s 1024 keeps long paths whole. The wait is capped at two minutes.
                    Assert.True(launcher.WaitForExit(120000));
                    Assert.Equal(0, launcher.ExitCode);
                }

                // strace prints execve arguments as a quoted array, so the match ends with
                // "scheduler", "abc" and the closing bracket.
                Assert.Contains("\"" + Path.Combine(installerTemp, "DesktopApp-Installer.exe") + "\", \"scheduler\", \"abc\"]", File.ReadAllText(trace));
                // InstallerTemp is removed only after the installer has exited.
                Assert.False(Directory.Exists(installerTemp));
            }
            finally
            {
                File.Delete(trace);
            }
        }
    }
}
