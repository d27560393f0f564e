using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Telritor.Helpers;

namespace Telritor.Installer
{
    /// <summary>
    /// Lets Firefox accept the installer's localhost certificate: Firefox keeps its own exceptions
    /// in cert_override.txt of each profile instead of using the Windows store.
    /// </summary>
    public class AddExceptionInFirefox
    {
        /// <summary>
        /// InstallSSL runs beside this task and stores the certificate first, so the wait is
        /// bounded.
        /// </summary>
        private const int mMaxWaitForCertificateInSeconds = 60;

        /// <summary>
        /// SHA-256, the fingerprint algorithm Firefox records.
        /// </summary>
        private const string mFingerprintAlgorithmOid = "OID.2.16.840.1.101.3.4.2.1";

        public void AddExceptionInFirefoxFile()
        {
            try
            {
                X509Certificate2 certificate = WaitForInstallerCertificate();
                if (certificate == null)
                {
                    InstallerLog.WriteToLogFile("AddExceptionInFirefoxFile : certificate not found", InstallerLog.LogFileName);
                    return;
                }

                foreach (string telritorDirectory in InstallerHelper.GetUsersTelritorDirectoryList())
                {
                    // ...\AppData\Roaming\Telritor beside ...\AppData\Roaming\Mozilla.
                    string profilesDirectory = Path.Combine(Path.GetDirectoryName(telritorDirectory), "Mozilla", "Firefox", "Profiles");
                    if (Directory.Exists(profilesDirectory))
                    {
                        foreach (string profileDirectory in Directory.GetDirectories(profilesDirectory))
                        {
                            AddExceptionInProfile(profileDirectory, certificate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("AddExceptionInFirefoxFile : " + ex, InstallerLog.LogFileName);
            }
        }

        /// <summary>
        /// Writes one exception for each installer port, replacing any earlier one for that host and port.
        /// Each line is host:port, fingerprint algorithm, fingerprint, override bits ("U", an
        /// untrusted issuer) and the certificate's key in Firefox's database.
        /// </summary>
        public void AddExceptionInProfile(string profileDirectory, X509Certificate2 certificate)
        {
            try
            {
                string overrideFile = Path.Combine(profileDirectory, "cert_override.txt");
                List<string> lines = File.Exists(overrideFile) ? File.ReadAllLines(overrideFile).ToList()
                    : new List<string> { "# PSM Certificate Override Settings file", "# This is a generated file!  Do not edit." };

                string fingerprint;
                using (SHA256 sha256 = SHA256.Create())
                {
                    fingerprint = BitConverter.ToString(sha256.ComputeHash(certificate.RawData)).Replace("-", ":");
                }
                string databaseKey = GetDatabaseKey(certificate);

                foreach (string port in InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER)
                {
                    string host = "localhost:" + port;
                    lines.RemoveAll(line => line.StartsWith(host + "\t"));
                    lines.Add(host + "\t" + mFingerprintAlgorithmOid + "\t" + fingerprint + "\tU\t" + databaseKey);
                }
                File.WriteAllLines(overrideFile, lines);
                InstallerLog.WriteToLogFile("AddExceptionInProfile : " + overrideFile, InstallerLog.LogFileName);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("AddExceptionInProfile : " + ex + " Profile : " + profileDirectory, InstallerLog.LogFileName);
            }
        }

        private X509Certificate2 WaitForInstallerCertificate()
        {
            for (int second = 0; second < mMaxWaitForCertificateInSeconds; second++)
            {
                X509Certificate2 certificate = InstallerHelper.GetCertificteFromStore();
                if (certificate != null)
                {
                    return certificate;
                }
                Thread.Sleep(1000);
            }
            return null;
        }

        /// <summary>
        /// Base64 of module and slot (both 0), the serial number's and the issuer's lengths as
        /// big-endian 32-bit numbers, then the serial number (big-endian) and the issuer's DER.
        /// </summary>
        private static string GetDatabaseKey(X509Certificate2 certificate)
        {
            byte[] serialNumber = certificate.GetSerialNumber().Reverse().ToArray();
            byte[] issuer = certificate.IssuerName.RawData;
            using (MemoryStream key = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(key))
            {
                writer.Write(0);
                writer.Write(0);
                writer.Write(IPAddress.HostToNetworkOrder(serialNumber.Length));
                writer.Write(IPAddress.HostToNetworkOrder(issuer.Length));
                writer.Write(serialNumber);
                writer.Write(issuer);
                writer.Flush();
                return Convert.ToBase64String(key.ToArray());
            }
        }
    }
}
