/*
 * Covers how the installer reads launch credentials, its base64 helper, the self-signed localhost
 * certificate and the Firefox certificate-override entries. Credentials builds the double base64
 * wrapping that the helper expects around the JSON. WindowsOnlyFact skips the certificate test
 * under Mono. The Firefox test works in a fresh temporary profile folder and calls
 * AddExceptionInProfile twice. This checks that a line for another host survives and that each
 * installer port ends up with exactly one line.
 */
extern alias installer;

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using installer::Telritor.Installer;
using Xunit;
using EncodingDecodeString = installer::Telritor.Solution.EncodingDecodeString;

namespace Telritor.Tests
{
    /// <summary>
    /// Mono's X509Certificate2 cannot take a private key (PlatformNotSupportedException), so a test
    /// that makes the installer's certificate runs on Windows only.
    /// </summary>
    public sealed class WindowsOnlyFactAttribute : FactAttribute
    {
        /// <summary>
        /// The check runs when the attribute is built, and xUnit reads Skip during discovery. The
        /// Mono.Runtime type exists only under Mono.
        /// </summary>
        public WindowsOnlyFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "Mono cannot attach a private key to an X509Certificate2.";
            }
        }
    }

    public class InstallerStartTests
    {
        /// <summary>
        /// Encodes twice: the JSON becomes base64, and that base64 text is encoded again.
        /// </summary>
        private static string Credentials(string json)
        {
            return EncodingDecodeString.EncodeTo64(EncodingDecodeString.EncodeTo64(json));
        }

        #region Launch credentials

        [Fact]
        public void LaunchCredentials_AreJsonInsideTwoLayersOfBase64()
        {
            string credentials = Credentials("{\"IsSeeMyContactsInTelritor\":\"Yes\"}");

            // The parsed object and the string helper must agree on the same field.
            Assert.Equal("Yes", InstallerHelper.GetLaunchAutoLoginInfo(credentials).IsSeeMyContactsInTelritor);
            Assert.Equal("Yes", InstallerHelper.IsSeeMyContactsInTelritor(credentials));
        }

        [Fact]
        public void LaunchCredentials_OtherThanYesOrNoCountAsNotSet()
        {
            // "maybe" yields an empty string rather than the raw value.
            Assert.Equal(string.Empty, InstallerHelper.IsSeeMyContactsInTelritor(Credentials("{\"IsSeeMyContactsInTelritor\":\"maybe\"}")));
        }

        [Fact]
        public void LaunchCredentials_EncodedOnceGiveNothing()
        {
            // With only one base64 layer the result is null, even though the JSON inside is valid.
            Assert.Null(InstallerHelper.GetLaunchAutoLoginInfo(EncodingDecodeString.EncodeTo64("{\"IsSeeMyContactsInTelritor\":\"no\"}")));
        }

        [Fact]
        public void Base64_RestoresPaddingAndThePlusSignsAQueryTurnedIntoSpaces()
        {
            // "ab>?" is "YWI+Pw==": a '+' inside and two padding characters.
            Assert.Equal("ab>?", EncodingDecodeString.DecodeFrom64("YWI Pw"));
        }

        #endregion

        #region Localhost certificate and Firefox exception

        [WindowsOnlyFact]
        public void Certificate_IsForLocalhostWithItsKeyAndTwentyYears()
        {
            // The same name is given as subject and issuer, so the certificate is self-signed.
            X509Certificate2 certificate = InstallerHelper.GenerateSelfSignedCertificate("cn=localhost", "cn=localhost");

            Assert.Equal("CN=localhost", certificate.Subject, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(certificate.Subject, certificate.Issuer);
            Assert.Contains("localhost", certificate.Extensions["2.5.29.17"].Format(false));
            Assert.True(certificate.HasPrivateKey);

            // The expected window starts at UTC midnight three days before today and ends exactly
            // twenty years later.
            DateTime notBefore = DateTime.UtcNow.Date.AddDays(-3);
            Assert.Equal(notBefore, certificate.NotBefore.ToUniversalTime());
            Assert.Equal(notBefore.AddYears(20), certificate.NotAfter.ToUniversalTime());
        }

        [Fact]
        public void FirefoxException_HasOneLineForEachInstallerPortAndKeepsOtherHosts()
        {
            string profile = Path.Combine(Path.GetTempPath(), "TelritorProfile" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(profile);
            string overrideFile = Path.Combine(profile, "cert_override.txt");
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.cer"));
            try
            {
                // A line for another host in the file's tab-separated layout: host:port, hash OID,
                // fingerprint, flags and a base64 key.
                File.WriteAllLines(overrideFile, new[] { "example.test:443\tOID.2.16.840.1.101.3.4.2.1\tAA:BB\tU\tAAAA" });
                AddExceptionInFirefox firefox = new AddExceptionInFirefox();

                firefox.AddExceptionInProfile(profile, certificate);
                // A second call must not add lines; Single below fails if any port appears twice.
                firefox.AddExceptionInProfile(profile, certificate);

                string[] lines = File.ReadAllLines(overrideFile);
                // SHA-256 of the DER bytes as uppercase hex pairs joined by colons, the
                // fingerprint form the file uses.
                string fingerprint = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(certificate.RawData)).Replace("-", ":");
                Assert.Contains(lines, line => line.StartsWith("example.test:443\t"));
                foreach (string port in InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER)
                {
                    string[] fields = lines.Single(line => line.StartsWith("localhost:" + port + "\t")).Split('\t');
                    // Fields 1 to 3 are the SHA-256 OID, the fingerprint and the flag "U".
                    Assert.Equal(new[] { "OID.2.16.840.1.101.3.4.2.1", fingerprint, "U" }, fields.Skip(1).Take(3));

                    // Module and slot 0, the lengths, the serial number and the issuer.
                    byte[] key = Convert.FromBase64String(fields[4]);
                    // GetSerialNumber returns the bytes little-endian, so they are reversed to DER
                    // order.
                    byte[] serial = Enumerable.Reverse(certificate.GetSerialNumber()).ToArray();
                    // For example, a 16-byte serial means key[11] is 16, the serial fills bytes 16
                    // to 31, and the issuer's DER runs from byte 32 to the end.
                    Assert.Equal(serial.Length, key[11]);
                    Assert.Equal(serial, key.Skip(16).Take(serial.Length));
                    Assert.Equal(certificate.IssuerName.RawData, key.Skip(16 + serial.Length));
                }
            }
            finally
            {
                // Removes the whole temporary profile, including the override file.
                Directory.Delete(profile, true);
            }
        }

        #endregion
    }
}
