/*
 * Runs the installer's update check end to end against a local HTTP server that serves files from
 * a fresh temp folder, and also tests the mode, URL-scheme, installed-version and package-file
 * helpers. The constructor writes the files and a manifest, finds a free loopback port, starts the
 * server and points the static InstallerService.WHEREIS_SERVER at it. Dispose puts that static
 * back, stops the server and deletes the folder. Because the static is shared and the registry
 * tests edit HKLM through TestRegistry, these tests depend on the assembly-wide ban on parallel
 * runs.
 */
extern alias installer;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using installer::Telritor.Installer;
using Telritor.Stubs;
using Xunit;

namespace Telritor.Tests
{
    /// <summary>
    /// The installer's update and package checks against the update server stand-in, and the
    /// registry and file rules they rest on.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        private const string TelritorKey = @"SOFTWARE\Telritor";
        private const string UpgradeCodesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";
        /// <summary>
        /// The installer's upgrade code {9BCFC08A-AC71-42EB-8032-4E29A6FF19DA} in the packed form
        /// Windows Installer files it under.
        /// </summary>
        private const string PackedUpgradeCode = "A80CFCB917CABE240823E4926AFF91AD";
        private const string ProductCode = "{12345678-ABCD-EF01-2345-6789ABCDEF01}";
        private const string PackedProductCode = "87654321DCBA10FE32547698BADCFE10";

        /// <summary>
        /// The GUID in "N" format adds 32 hex digits with no hyphens, so each test instance gets
        /// its own folder.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "TelritorUpdates" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value before
        /// the constructor replaces it, and Dispose can restore it.
        /// </summary>
        private readonly string mWhereIsServer = InstallerService.WHEREIS_SERVER;
        private readonly UpdateServer mServer;
        private readonly string mServerUrl;

        public UpdateCheckTests()
        {
            Directory.CreateDirectory(mFolder);
            File.WriteAllText(Path.Combine(mFolder, "DesktopApp-Installer.exe"), "installer");
            File.WriteAllText(Path.Combine(mFolder, "wbsetup.msi"), "package of the desktop app");
            // The manifest maps ids 111 and 222 to a file and its metadata, and the update-check
            // tests read these back through DownloadAppAPICall. Entry 111 leaves out
            // is_critical_update, and its test expects false.
            File.WriteAllText(Path.Combine(mFolder, "manifest.json"),
                "{ \"111\": { \"file\": \"DesktopApp-Installer.exe\", \"version\": \"0.0.0\" }," +
                "  \"222\": { \"file\": \"wbsetup.msi\", \"version\": \"2.5.0.7\", \"is_critical_update\": true, \"is_uninstallation_required\": true } }");

            // Binding to port 0 lets the OS pick a free port. The port is read and the listener is
            // released, so UpdateServer can bind the same port.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            mServerUrl = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
            freePort.Stop();
            mServer = new UpdateServer(mServerUrl, mFolder);
            mServer.Start();
            // This must follow the server start because the URL is only known once the port is
            // chosen. All later DownloadAppAPICall calls in this instance go to the local
            // index.php.
            InstallerService.WHEREIS_SERVER = mServerUrl + "index.php";
        }

        public void Dispose()
        {
            InstallerService.WHEREIS_SERVER = mWhereIsServer;
            mServer.Dispose();
            Directory.Delete(mFolder, true);
        }

        #region Update check

        [Fact]
        public void UpdateCheck_GetsThePackageTheServerHasAndItDownloads()
        {
            InstallerService.DownloadAppResponse package = new InstallerService().DownloadAppAPICall("222");

            Assert.Equal("2.5.0.7", package.PackageVersion);
            Assert.True(package.IsCriticalUpdate);
            Assert.True(package.IsManualUninstallationRequired);
            // Size must equal the byte length of the served file on disk.
            Assert.Equal(new FileInfo(Path.Combine(mFolder, "wbsetup.msi")).Length, package.Size);

            string downloaded = Path.Combine(mFolder, "downloaded.msi");
            using (WebClient client = new WebClient())
            {
                // The URL is rewritten to the scheme of WHEREIS_SERVER, which is http here, so the
                // download reaches the local server. The downloaded bytes must then match the hash
                // the server reported.
                client.DownloadFile(InstallerService.GetUpdateUrlAsPerWhereIs(package.Url), downloaded);
            }
            Assert.True(InstallerHelper.ValidateHashOfFile(downloaded, package.Hash));
        }

        [Fact]
        public void UpdateCheck_GetsTheInstallerVersion()
        {
            InstallerService.DownloadAppResponse installerInfo = new InstallerService().DownloadAppAPICall("111");

            Assert.Equal("0.0.0", installerInfo.PackageVersion);
            Assert.False(installerInfo.IsCriticalUpdate);
            Assert.True(InstallerHelper.ValidateHashOfFile(Path.Combine(mFolder, "DesktopApp-Installer.exe"), installerInfo.Hash));
        }

        [Fact]
        public void UpdateCheck_UnknownPackageGivesNoUrl()
        {
            // An unknown id gives no response object at all. When there is no server, a response
            // still comes back but its Url is null.
            Assert.Null(new InstallerService().DownloadAppAPICall("999"));
        }

        [Fact]
        public void UpdateCheck_NoServerGivesAnEmptyAnswer()
        {
            // The server is stopped before the call, so the request finds nothing listening on the
            // port.
            mServer.Dispose();

            Assert.Null(new InstallerService().DownloadAppAPICall("222").Url);
        }

        #endregion

        #region Which server and URLs

        [Theory]
        [InlineData(null, "https://wi.vendor.example/index.php", "https://vendor.example/installer/chromewin64", "https://vendor.example/installer/chromewin64")]
        [InlineData("Dev", "http://devwhereis.vendor-dev.example/index.php", "http://dev1.vendor-dev.example/installer/chromewin64", "http://dev1.vendor-dev.example/installer/firefoxwin64")]
        [InlineData("qa2production", "https://qa-wi.vendor.example/index.php", "https://qa2.vendor.example/installer/chromewin64", "https://qa2.vendor.example/installer/firefoxwin64")]
        [InlineData("Production", "https://wi.vendor.example/index.php", "https://vendor.example/installer/chromewin64", "https://vendor.example/installer/firefoxwin64")]
        public void Mode_PicksTheUpdateServerAndBrowserInstaller(string mode, string whereIs, string chromeUrl, string firefoxUrl)
        {
            // The whole Telritor key is removed first so the null row sees no Mode value, and
            // disposing TestRegistry restores it. With no Mode, both calls return the same
            // installer URL. With "Production", the false call returns the other browser's URL.
            using (TestRegistry registry = new TestRegistry().Remove(TelritorKey))
            {
                if (mode != null)
                {
                    registry.Set(TelritorKey, "Mode", mode);
                }

                Assert.Equal(whereIs, InstallerService.GetWhereAsPerMode());
                Assert.Equal(chromeUrl, InstallerService.GetInstallerUrlsAsPerMode(true));
                Assert.Equal(firefoxUrl, InstallerService.GetInstallerUrlsAsPerMode(false));
            }
        }

        [Theory]
        [InlineData("https://wi.example/index.php", "http://files.example/a.msi", "https://files.example/a.msi")]
        [InlineData("https://wi.example/index.php", "files.example/a.msi", "https://files.example/a.msi")]
        [InlineData("https://wi.example/index.php", "https://files.example/a.msi", "https://files.example/a.msi")]
        [InlineData("http://wi.example/index.php", "https://files.example/a.msi", "http://files.example/a.msi")]
        [InlineData("http://wi.example/index.php", "files.example/a.msi", "http://files.example/a.msi")]
        public void PackageUrl_TakesTheUpdateServersScheme(string whereIs, string url, string expected)
        {
            // Dispose restores this static after each row.
            InstallerService.WHEREIS_SERVER = whereIs;

            Assert.Equal(expected, InstallerService.GetUpdateUrlAsPerWhereIs(url));
        }

        #endregion

        #region Installed version

        /// <summary>
        /// On a 64-bit OS the Uninstall entry is written under Wow6432Node, the 32-bit registry
        /// view, which is where the helper is expected to find it.
        /// </summary>
        private static string UninstallKey
        {
            get { return (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode; }
        }

        [Fact]
        public void InstalledVersion_IsNoneWithoutTheUpgradeCode()
        {
            // With the upgrade-code key gone, the helper returns an empty string and leaves the
            // flag false.
            using (new TestRegistry().Remove(UpgradeCodesKey + "\\" + PackedUpgradeCode))
            {
                bool isManyProductCodeExist = false;

                Assert.Equal(string.Empty, InstallerHelper.GetCurrentRegisteredVersion(ref isManyProductCodeExist));
                Assert.False(isManyProductCodeExist);
            }
        }

        [Fact]
        public void InstalledVersion_IsTheDisplayVersionOfTheOneProduct()
        {
            // The key is removed first so values seeded on the machine cannot add a second product
            // code. That leaves exactly one value name under the upgrade code, and its
            // DisplayVersion sits under the Uninstall key.
            using (new TestRegistry().Remove(UpgradeCodesKey + "\\" + PackedUpgradeCode)
                .Set(UpgradeCodesKey + "\\" + PackedUpgradeCode, PackedProductCode, string.Empty)
                .Set(UninstallKey, "DisplayVersion", "2.4.1.0"))
            {
                // The flag starts true so the test shows the helper resets it to false.
                bool isManyProductCodeExist = true;

                Assert.Equal("2.4.1.0", InstallerHelper.GetCurrentRegisteredVersion(ref isManyProductCodeExist));
                Assert.False(isManyProductCodeExist);
            }
        }

        [Fact]
        public void InstalledVersion_IsNoneWhenSeveralProductsShareTheUpgradeCode()
        {
            // Two value names under the same upgrade code mean two product codes. So the version
            // comes back empty even though DisplayVersion exists.
            using (new TestRegistry().Remove(UpgradeCodesKey + "\\" + PackedUpgradeCode)
                .Set(UpgradeCodesKey + "\\" + PackedUpgradeCode, PackedProductCode, string.Empty)
                .Set(UpgradeCodesKey + "\\" + PackedUpgradeCode, "0123456789ABCDEF0123456789ABCDEF", string.Empty)
                .Set(UninstallKey, "DisplayVersion", "2.4.1.0"))
            {
                // The flag starts false, so a true result can only come from the helper.
                bool isManyProductCodeExist = false;

                Assert.Equal(string.Empty, InstallerHelper.GetCurrentRegisteredVersion(ref isManyProductCodeExist));
                Assert.True(isManyProductCodeExist);
            }
        }

        #endregion

        #region Package reuse

        [Fact]
        public void PackageHash_IsFortyLowercaseHexDigitsOfAnExistingFile()
        {
            string package = Path.Combine(mFolder, "wbsetup.msi");
            string hash;
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                // SHA-1 gives 20 bytes. BitConverter writes them as hyphen-separated pairs, and
                // removing the hyphens leaves 40 hex characters, which are then lowercased.
                hash = BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(package))).Replace("-", string.Empty).ToLower();
            }

            Assert.True(InstallerHelper.ValidateHashOfFile(package, hash));
            // The uppercase form fails, so the comparison is case-sensitive. An empty hash and a
            // missing file both fail too.
            Assert.False(InstallerHelper.ValidateHashOfFile(package, hash.ToUpper()));
            Assert.False(InstallerHelper.ValidateHashOfFile(package, string.Empty));
            Assert.False(InstallerHelper.ValidateHashOfFile(Path.Combine(mFolder, "missing.msi"), hash));
        }

        [Fact]
        public void PackageReuse_FindsAMatchingPackageInProgramDataOrAUsersTemp()
        {
            string hash = new InstallerService().DownloadAppAPICall("222").Hash;
            string programData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telritor");
            // The Users folder sits at the root of the drive holding ProgramData. isUsersRootNew
            // decides whether cleanup deletes the whole folder or only the test user's folder.
            string usersRoot = Path.Combine(new DirectoryInfo(programData).Root.FullName, "Users");
            bool isUsersRootNew = !Directory.Exists(usersRoot);
            string userTemp = Path.Combine(usersRoot, "telritor-test-user", "AppData", "Roaming", "Telritor", "temp");
            Directory.CreateDirectory(programData);
            Directory.CreateDirectory(userTemp);
            // The copy gets a name other than wbsetup.msi, so finding it does not depend on the
            // file name.
            string inProgramData = Path.Combine(programData, "wbsetup (7).msi");
            string inUserTemp = Path.Combine(userTemp, "wbsetup.msi");
            try
            {
                // Before any copy exists, neither place holds a match and the result is empty.
                Assert.Equal(string.Empty, InstallerHelper.GetMatchingHashFile(hash));

                File.Copy(Path.Combine(mFolder, "wbsetup.msi"), inProgramData);
                Assert.Equal(inProgramData, InstallerHelper.GetMatchingHashFile(hash));

                // Moving the file rather than copying it leaves the user temp folder as the only
                // place it can be found.
                File.Move(inProgramData, inUserTemp);
                Assert.Equal(inUserTemp, InstallerHelper.GetMatchingHashFile(hash));
            }
            finally
            {
                File.Delete(inProgramData);
                // Users is deleted only if this test created it, so an existing Users tree is
                // kept.
                Directory.Delete(isUsersRootNew ? usersRoot : Path.Combine(usersRoot, "telritor-test-user"), true);
            }
        }

        [Fact]
        public void PackageName_CountsUpPastTakenNames()
        {
            File.WriteAllText(Path.Combine(mFolder, "my setup.msi"), string.Empty);
            // A directory with the numbered name also counts as taken, so the first free name
            // becomes "(2)".
            Directory.CreateDirectory(Path.Combine(mFolder, "my setup (1).msi"));
            File.WriteAllText(Path.Combine(mFolder, "mysetup.msi"), string.Empty);

            Assert.Equal(Path.Combine(mFolder, "my setup (2).msi"), InstallerHelper.GetDestinationFileFolderName(Path.Combine(mFolder, "my setup.msi")));
            // With true, the spaces are dropped. Since "mysetup.msi" exists, the result is
            // "mysetup(1).msi", with no space before the parenthesis.
            Assert.Equal(Path.Combine(mFolder, "mysetup(1).msi"), InstallerHelper.GetDestinationFileFolderName(Path.Combine(mFolder, "my setup.msi"), true));
            // A name that is not taken comes back unchanged.
            Assert.Equal(Path.Combine(mFolder, "free.msi"), InstallerHelper.GetDestinationFileFolderName(Path.Combine(mFolder, "free.msi")));
        }

        #endregion
    }
}
