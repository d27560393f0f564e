/*
 * Covers the launcher wrapper: the Windows version check, the .NET release check, and the .NET
 * download address chosen by the registry Mode. It also covers the retry offered on the error
 * screen, exit-code handling in a private process runner, the encrypted log and embedded assembly
 * loading. Registry-based tests build their setup with chained Remove and Set calls on a
 * TestRegistry inside a using block. The error-screen test runs a modal form on its own STA thread
 * and drives it from a task started by the Shown event.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telritor.Helpers;
using Telritor.InstallerWrapper;
using Telritor.Solution;
using Xunit;

namespace Telritor.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// The key paths read by the checks; the tests remove them and set values beneath them.
        /// </summary>
        private const string WindowsVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string DotNetKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string TelritorKey = @"SOFTWARE\Telritor";

        #region OS check

        [Fact]
        public void OsCheck_AcceptsWindows10FromTheMajorAndMinorNumbers()
        {
            // CurrentVersion says 6.3 while the numbers say 10.0, so passing shows the major and
            // minor numbers decide.
            using (new TestRegistry().Remove(WindowsVersionKey)
                .Set(WindowsVersionKey, "CurrentMajorVersionNumber", 10)
                .Set(WindowsVersionKey, "CurrentMinorVersionNumber", 0)
                .Set(WindowsVersionKey, "CurrentVersion", "6.3"))
            {
                bool isVersionFound = false;
                string message = string.Empty;

                // isVersionFound and message are outputs, filled in by the check.
                Assert.True(OSVersionInfo.IsTelritorSupportedOperatingSystem(ref isVersionFound, ref message));
                Assert.True(isVersionFound);
                Assert.Equal("Windows 10", OSVersionInfo.Name);
                Assert.Contains("Windows 10", message);
            }
        }

        [Fact]
        public void OsCheck_RejectsAMachineWithoutAVersionKey()
        {
            using (new TestRegistry().Remove(WindowsVersionKey))
            {
                // Starts true so the assertion shows the check clears it.
                bool isVersionFound = true;
                string message = string.Empty;

                Assert.False(OSVersionInfo.IsTelritorSupportedOperatingSystem(ref isVersionFound, ref message));
                Assert.False(isVersionFound);
                Assert.NotEmpty(message);
            }
        }

        [Theory]
        [InlineData("6.1", "Windows 7", true)]
        [InlineData("6.0", "Windows Vista", false)]
        public void OsCheck_StartsAtWindows7WhenOnlyCurrentVersionIsThere(string currentVersion, string name, bool expected)
        {
            // With only CurrentVersion present, 6.1 is named Windows 7 and accepted, while 6.0 is
            // named Windows Vista and rejected.
            using (new TestRegistry().Remove(WindowsVersionKey).Set(WindowsVersionKey, "CurrentVersion", currentVersion))
            {
                bool isVersionFound = false;
                string message = string.Empty;

                Assert.Equal(expected, OSVersionInfo.IsTelritorSupportedOperatingSystem(ref isVersionFound, ref message));
                Assert.Equal(name, OSVersionInfo.Name);
            }
        }

        #endregion

        #region .NET check and download

        [Theory]
        [InlineData(378389, true)]
        [InlineData(378388, false)]
        public void DotNetCheck_NeedsRelease378389(int release, bool expected)
        {
            // Boundary case: 378389 passes and one less fails.
            using (new TestRegistry().Set(DotNetKey, "Release", release))
            {
                Assert.Equal(expected, InstallerWrapperHelper.GetFramworkValue());
            }
        }

        [Fact]
        public void DotNetCheck_FailsWithoutTheKey()
        {
            using (new TestRegistry().Remove(DotNetKey))
            {
                // A missing key yields false rather than an exception.
                Assert.False(InstallerWrapperHelper.GetFramworkValue());
            }
        }

        [Theory]
        [InlineData(null, "https://telritor.example/installer/dotnet/")]
        [InlineData("Local", "https://telritor.example/installer/dotnet/")]
        [InlineData("dev", "https://dev1.telritor.example/installer/dotnet/")]
        [InlineData("QAProduction", "https://qa1.telritor.example/installer/dotnet/")]
        [InlineData("QA1Production", "https://qa1.telritor.example/installer/dotnet/")]
        [InlineData("QA2Production", "https://qa2.telritor.example/installer/dotnet/")]
        [InlineData("Production", "https://telritor.example/installer/dotnet/")]
        public void DotNetUrl_FollowsTheRegistryMode(string mode, string expectedUrl)
        {
            // The key is removed first, so the null case runs with no Mode value at all. That
            // case, Local and Production all expect the same address.
            using (TestRegistry registry = new TestRegistry().Remove(TelritorKey))
            {
                if (mode != null)
                {
                    registry.Set(TelritorKey, "Mode", mode);
                }
                Assert.Equal(expectedUrl, InstallerWrapperHelper.GetDotNetUrl());
            }
        }

        [Fact]
        public void DotNetDownload_FailureOffersRetryEvenWhenItEndsBeforeTheWindowIsShown()
        {
            // Written from the task on the Shown event and read on the test thread after Join.
            bool isRetryShown = false;
            Exception screenError = null;
            Thread screen = new Thread(() =>
            {
                frmError form = new frmError(true);
                // Program.ShowDotNetInstallingScreenThread hides the link until the error view.
                form.lnkDownload.Visible = false;
                // There is no network here, so a download started with the form fails before ShowDialog.
                Thread.Sleep(1000);
                // Polls every 100 ms, up to 300 times or about 30 seconds, for the Retry button to
                // appear. It stops early once the button is visible.
                form.Shown += (sender, e) => Task.Run(() =>
                {
                    for (int i = 0; i < 300 && !isRetryShown; i++)
                    {
                        Thread.Sleep(100);
                        // Invoke reads the control on the form's own thread, as WinForms requires.
                        isRetryShown = (bool)form.Invoke((Func<bool>)(() => form.btnRetry.Visible));
                    }
                    if (isRetryShown)
                    {
                        // Retry closes the screen without ending the process.
                        form.Invoke((Action)form.btnRetry.PerformClick);
                    }
                });
                try
                {
                    // Runs the modal loop on this thread until Retry closes the form. Any
                    // exception is kept for the test thread to assert on.
                    form.ShowDialog();
                }
                catch (Exception ex)
                {
                    screenError = ex;
                }
            });
            // WinForms dialogs need a single-threaded apartment.
            screen.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the process alive if the dialog hangs.
            screen.IsBackground = true;
            screen.Start();

            // 40 seconds covers the one-second sleep and the 30-second polling limit.
            Assert.True(screen.Join(40000));
            Assert.Null(screenError);
            Assert.True(isRetryShown);
        }

        [Fact]
        public void DotNetInstall_AFailingExitCodeIsAFailureAndNotARestart()
        {
            // The runner is private and static, so it is reached by reflection. Reflection writes
            // by-ref results back into the argument array, which lets index 2 be read after
            // Invoke.
            MethodInfo processRunner = typeof(InstallerWrapperHelper).GetMethod("ProcessRunner2", BindingFlags.NonPublic | BindingFlags.Static);
            // Exit codes here stop at 255, so 1 stands for a failing installer such as 1603.
            object[] failed = { "/bin/sh", "-c \"exit 1\"", true, true };
            object[] succeeded = { "/bin/sh", "-c \"exit 0\"", true, true };

            // An exit code of 1 makes the runner return false, and exit 0 makes it return true. In
            // both cases the flag at index 2 ends false, so neither is treated as a restart.
            Assert.False((bool)processRunner.Invoke(null, failed));
            Assert.False((bool)failed[2]);
            Assert.True((bool)processRunner.Invoke(null, succeeded));
            Assert.False((bool)succeeded[2]);
        }

        #endregion

        #region Log and embedded assemblies

        [Fact]
        public void Log_WritesEachLineEncryptedWithTheEndFlag()
        {
            string directory = Path.Combine(Path.GetTempPath(), "TelritorLogTest" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                // DateTime.Now.ToString() has second resolution. The loop repeats until the time
                // before and after the write match, so the logged timestamp is known exactly.
                string before, after;
                do
                {
                    before = DateTime.Now.ToString();
                    InstallerLog.WriteToLogFile("Starting Installation", directory);
                    after = DateTime.Now.ToString();
                }
                while (before != after);

                // The log file is named by the day in dd_MM_yyyy form; its last line is the one
                // just written.
                string line = File.ReadAllLines(Path.Combine(directory, "WBInstallerLog_" + DateTime.Now.ToString("dd_MM_yyyy") + ".txt")).Last();
                Assert.DoesNotContain("Starting Installation", line);
                // Expects "timestamp : message" encrypted as one string, matching a fresh Encrypt
                // of the same text.
                Assert.Equal(new LogEncryptor().Encrypt(before + " : Starting Installation"), line);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void LogEncryption_TurnsTheTextBackOnlyWithTheSamePassPhrase()
        {
            string cipherText = LogEncryptionAlgorithm.Encrypt("Installation Ended", "first phrase");

            Assert.Equal("Installation Ended", LogEncryptionAlgorithm.Decrypt(cipherText, "first phrase"));
            // ThrowsAny also accepts subclasses of CryptographicException.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => LogEncryptionAlgorithm.Decrypt(cipherText, "other phrase"));
        }

        [Fact]
        public void EmbeddedAssembly_LoadsTheZipLibraryAndFindsItByFullName()
        {
            // Loads the resource by its manifest name and registers it under the file name.
            EmbeddedAssembly.Load("Telritor.InstallerWrapper.ICSharpCode.SharpZipLib.dll", "ICSharpCode.SharpZipLib.dll");
            // Naming a type from the library binds the assembly and gives its full name.
            string fullName = typeof(ICSharpCode.SharpZipLib.Zip.ZipFile).Assembly.FullName;

            Assert.Equal(fullName, EmbeddedAssembly.Get(fullName).FullName);
            // A full name that was never loaded yields null.
            Assert.Null(EmbeddedAssembly.Get("Missing, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
        }

        #endregion
    }
}
