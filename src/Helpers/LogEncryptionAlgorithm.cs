/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, turning a pass phrase into a 256-bit
 * key and using one fixed initialisation vector for every call. Encrypt returns the ciphertext as
 * Base64, and Decrypt turns that Base64 back into UTF-8 text, so the two only round-trip when both
 * are given the same pass phrase.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Telritor.Helpers
{
    public static class LogEncryptionAlgorithm
    {
        /// <summary>
        /// Sixteen ASCII bytes, matching the 128-bit block size RijndaelManaged has by default,
        /// which is the vector length CreateEncryptor and CreateDecryptor expect.
        /// </summary>
        private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("tu89geji340t89u2");
        private const int keysize = 256;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
            // keysize / 8 asks for 32 bytes, a 256-bit key; with a null salt the same pass phrase
            // yields the same bytes on every call, which is what lets Decrypt rebuild the key
            // Encrypt used.
            byte[] keyBytes = password.GetBytes(keysize / 8);
            using (var symmetricKey = new RijndaelManaged())
            {
              
                symmetricKey.Mode = CipherMode.CBC;
                using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                            // FlushFinalBlock pads and writes the last block, so the output is a
                            // whole number of 16-byte blocks; for example, a 20-byte message
                            // becomes 32 bytes and 44 Base64 characters.
                            cryptoStream.FlushFinalBlock();
                            var cipherTextBytes = memoryStream.ToArray();
                            return Convert.ToBase64String(cipherTextBytes);
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
            byte[] keyBytes = password.GetBytes(keysize / 8);
            using (var symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                {
                    using (var memoryStream = new MemoryStream(cipherTextBytes))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            // Padding only ever adds bytes, so the ciphertext length is enough
                            // room for the plaintext; the returned count trims the padding-sized
                            // slack from the decoded string.
                            var plainTextBytes = new byte[cipherTextBytes.Length];
                            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                        }
                    }
                }
            }
        }
    }
}
