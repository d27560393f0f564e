namespace Telritor.Helpers.Crypto
{
    /// <summary>
    /// Enum for Asymmetric Key Type
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// Key for RSA Enc/Dec
        /// </summary>
        Exchange = 1,

        /// <summary>
        /// Key for RSA Sign/Verify
        /// </summary>
        Signature = 2
    }
}
