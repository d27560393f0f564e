using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Telritor.Helpers.Crypto
{
    /// <summary>
    /// Makes self-signed certificates with their private key. Disposing releases the RSA keys it
    /// made.
    /// </summary>
    public class CryptContext : IDisposable
    {
        private RSA mKey;

        /// <summary>
        /// An RSA SHA-256 certificate signed by its own key. The key travels with the certificate,
        /// exportable only when the properties ask for it.
        /// </summary>
        public X509Certificate2 CreateSelfSignedCertificate(SelfSignedCertProperties properties)
        {
            if (mKey != null)
            {
                mKey.Dispose();
            }
            mKey = RSA.Create(properties.KeyBitLength);
            CertificateRequest request = new CertificateRequest(properties.Name, mKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using (X509Certificate2 certificate = request.CreateSelfSigned(properties.ValidFrom, properties.ValidTo))
            {
                // The key of CreateSelfSigned lives only in this process; a round trip through PFX
                // attaches it to the certificate with the requested export rule.
                X509KeyStorageFlags flags = properties.IsPrivateKeyExportable ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
                return new X509Certificate2(certificate.Export(X509ContentType.Pfx), (string)null, flags);
            }
        }

        public void Dispose()
        {
            if (mKey != null)
            {
                mKey.Dispose();
                mKey = null;
            }
        }
    }
}
