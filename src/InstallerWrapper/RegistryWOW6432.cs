using Microsoft.Win32;
using System;
using Telritor.Helpers;

namespace Telritor.InstallerWrapper
{
    /// <summary>
    /// Reads a registry value from the 64-bit or the 32-bit view, whatever the bitness of this
    /// process. The RegHive handles are the values of RegistryHive itself.
    /// </summary>
    public static class RegistryWOW6432
    {
        public static string GetRegKey64(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            return GetRegKey(inHive, inKeyName, inPropertyName, RegistryView.Registry64);
        }

        public static string GetRegKey32(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            return GetRegKey(inHive, inKeyName, inPropertyName, RegistryView.Registry32);
        }

        /// <summary>
        /// Null when the key or the value is missing, or on any failure (logged).
        /// </summary>
        private static string GetRegKey(UIntPtr inHive, string inKeyName, string inPropertyName, RegistryView view)
        {
            try
            {
                using (RegistryKey hive = RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)inHive.ToUInt32()), view))
                using (RegistryKey key = hive.OpenSubKey(inKeyName))
                {
                    object value = key == null ? null : key.GetValue(inPropertyName);
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetRegKey : " + ex + " key : " + inKeyName + " value : " + inPropertyName, "");
                return null;
            }
        }
    }
}
