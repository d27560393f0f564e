using System;
using System.Security.Cryptography.X509Certificates;

namespace Telritor.Helpers.Crypto
{
    /// <summary>
    /// What CryptContext.CreateSelfSignedCertificate makes: subject (also the issuer), validity and
    /// RSA key.
    /// </summary>
    public class SelfSignedCertProperties
    {
        public X500DistinguishedName Name { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public int KeyBitLength { get; set; }
        public bool IsPrivateKeyExportable { get; set; }
    }
}
