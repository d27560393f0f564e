using Microsoft.Win32;
using System;
using Telritor.Helpers;

namespace Telritor.Solution
{
    /// <summary>
    /// The Windows version as the registry records it. Environment.OSVersion reports Windows 8.1
    /// and 10 as 6.2 to programs without a manifest, so the version is read from
    /// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion instead.
    /// </summary>
    public static class OSVersionInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Windows 7 is 6.1; every later version is supported too.
        /// </summary>
        private static readonly Version MinimumSupportedVersion = new Version(6, 1);

        /// <summary>
        /// "Windows 7", "Windows 8", "Windows 8.1", "Windows 10" and so on; "Unknown" when the
        /// version cannot be read.
        /// </summary>
        public static string Name
        {
            get { return GetName(GetWindowsVersion()); }
        }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// One line for the log: OS name and version, bitness and runtime version.
        /// </summary>
        public static string SystemInformation()
        {
            Version version = GetWindowsVersion();
            return "OS : " + GetName(version) + " (" + version + ") " + (Is64BitOperatingSystem() ? "64 Bit" : "32 Bit") + ", CLR : " + Environment.Version;
        }

        /// <summary>
        /// True from Windows 7 on. isVersionFound tells whether the registry held a version at all;
        /// a machine without one is not supported. The message says what was found.
        /// </summary>
        public static bool IsTelritorSupportedOperatingSystem(ref bool isVersionFound, ref string message)
        {
            Version version = GetWindowsVersion();
            isVersionFound = version != null;
            if (!isVersionFound)
            {
                message = "Operating system : version not found in the registry, not supported.";
                return false;
            }

            bool isSupported = version >= MinimumSupportedVersion;
            message = "Operating system : " + GetName(version) + " (" + version + ") " + (isSupported ? "is supported." : "is not supported.");
            return isSupported;
        }

        private static string GetName(Version version)
        {
            if (version == null)
            {
                return "Unknown";
            }
            switch (version.Major * 10 + version.Minor)
            {
                case 50: return "Windows 2000";
                case 51: return "Windows XP";
                case 52: return "Windows XP 64-Bit";
                case 60: return "Windows Vista";
                case 61: return "Windows 7";
                case 62: return "Windows 8";
                case 63: return "Windows 8.1";
                case 100: return "Windows 10";
                default: return "Windows " + version;
            }
        }

        /// <summary>
        /// CurrentMajorVersionNumber and CurrentMinorVersionNumber exist from Windows 10 on; older
        /// versions have only the "6.1"-style CurrentVersion string. Null when neither is there.
        /// </summary>
        private static Version GetWindowsVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
                {
                    if (key == null)
                    {
                        return null;
                    }

                    object major = key.GetValue("CurrentMajorVersionNumber");
                    object minor = key.GetValue("CurrentMinorVersionNumber");
                    if (major != null && minor != null)
                    {
                        return new Version(Convert.ToInt32(major), Convert.ToInt32(minor));
                    }

                    Version version;
                    object currentVersion = key.GetValue("CurrentVersion");
                    return currentVersion != null && Version.TryParse(currentVersion.ToString(), out version) ? version : null;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetWindowsVersion : " + ex, "");
                return null;
            }
        }
    }
}
