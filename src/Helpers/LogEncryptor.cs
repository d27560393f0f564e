/*
 * Wraps LogEncryptionAlgorithm with a fixed key so each log message is stored as Base64 ciphertext
 * followed by a marker string, and reverses this by splitting a log file on that marker and
 * writing the decrypted pieces to a second file beside it.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace Telritor.Helpers
{
    public class LogEncryptor
    {
        private string EncryptionKey = "<log-encryption-key>";
        private string EncryptionPaddingFlag = "d3382aa59155ea244d9e1fa8c4b8d8668ce92c86";

        public string Encrypt(string message)
        {
            string encryptedMessage = LogEncryptionAlgorithm.Encrypt(message, EncryptionKey);
            // The trailing marker is what DecodeLogFile splits on to recover message boundaries.
            return (encryptedMessage + EncryptionPaddingFlag);
        }

        public void DecodeLogFile(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            // For C:\Logs\log.txt the split leaves C:\Logs\, so output goes to
            // C:\Logs\Decodedlog.txt.
            string filePathOfDecryptedFile = Regex.Split(filePath, fileName)[0] + "Decoded" + fileName;
            string contentOfFile = File.ReadAllText(filePath, Encoding.UTF8);
            string[] logLines = Regex.Split(contentOfFile, EncryptionPaddingFlag);
            string decryptedLog = "";

            for (int i = 0; i < logLines.Length; i++)
            {
                 decryptedLog = LogEncryptionAlgorithm.Decrypt(logLines[i],EncryptionKey);
                 using (StreamWriter w = File.AppendText(filePathOfDecryptedFile))
                 {
                     w.WriteLine(decryptedLog);
                 }
            }
        }
    }
}
