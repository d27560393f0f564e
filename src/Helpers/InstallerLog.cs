using Telritor.Solution;
using System;
using System.IO;

namespace Telritor.Helpers
{
    public static class InstallerLog
    {
        private static LogEncryptor encryptedLog = new LogEncryptor();

        /// <summary>
        /// The log directory the installer passes to WriteToLogFile; empty keeps the default daily
        /// log in ProgramData\Telritor.
        /// </summary>
        public static string LogFileName = string.Empty;

        /// <summary>
        /// Returns true in every case, so the result does not show whether the line was written.
        /// </summary>
        public static bool WriteToLogFile(string logText, string logFileDirectory = "")
        {
            string logFileName = null;
            try
            {
                if (string.IsNullOrEmpty(logFileDirectory))
                {
                    // Resolves to the ProgramData\Telritor folder. The trailing separator is needed
                    // because the file name is joined by plain concatenation.
                    logFileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductInfo.AppDisplayName) + Path.DirectorySeparatorChar;
                }

                // One file per day, for example WBInstallerLog_05_03_2020.txt. A directory passed
                // in by the caller must also end with a separator.
                logFileName = logFileDirectory + "WBInstallerLog_" + DateTime.Now.ToString("dd_MM_yyyy") + ".txt";
                if (!Directory.Exists(logFileDirectory))
                {
                    Directory.CreateDirectory(logFileDirectory);
                }
                // With null text the directory is still created, but nothing is written.
                if (logText != null)
                {
                    // The timestamp is added before encryption, so it is only readable after
                    // decoding.
                    logText = DateTime.Now + " : " + logText;
                    logText = encryptedLog.Encrypt(logText);
                    using (StreamWriter w = File.AppendText(logFileName))
                    {
                        w.WriteLine(logText);
                    }
                }
            }
            catch
            {
            }
            return true;
        }
    }
}
