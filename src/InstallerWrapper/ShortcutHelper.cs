/*
 * Creates and deletes Windows shortcut (.lnk) files. A link is built through the COM IShellLink
 * interface and written to disk through IPersistFile. Failures in any of the three methods are
 * caught, logged and reported as false. RegHive holds two static UIntPtr handle values.
 */
using System;
using System.IO;
using Telritor.Helpers;

namespace Telritor.InstallerWrapper
{
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
    }

    public static class ShortcutHelper
    {
        /// <summary>
        /// Always saves as "Telritor Installer.lnk" in targetFolder. The "Minimized" argument is added
        /// only when requested. Failures are logged and return false.
        /// </summary>
        static public bool CreateShortCut(string description, string appPath, string targetFolder, bool IsShowMinimized = false)
        {
            try
            {
                // The ShellLink COM object is cast to IShellLink. A failure in the cast, a setter
                // or Save lands in the catch.
                IShellLink link = (IShellLink)new ShellLink();
                link.SetDescription(description);
                link.SetPath(appPath);
                if (IsShowMinimized == true)
                {
                    link.SetArguments("Minimized");
                }
                // The icon is taken from index 0 of the target executable itself.
                link.SetIconLocation(appPath, 0);
                var file = (System.Runtime.InteropServices.ComTypes.IPersistFile)link;
                // Passing false to IPersistFile.Save writes the file without making it the
                // object's current file.
                file.Save(Path.Combine(targetFolder, "Telritor Installer.lnk"), false);
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CreateShortCut1 : " + ex, "");
                return false;
            }
        }
        /// <summary>
        /// The link's target is the targetFolder parameter, and the file is written to destination
        /// combined with linkName. No extension is added, so linkName must carry it, e.g.
        /// "C:\Desktop" and "App.lnk". Arguments are always set, which means an empty string when
        /// the caller gives none.
        /// </summary>
        static public bool CreateShortCut(string description, string destination, string targetFolder, string iconPath, string linkName, string argument = "")
        {
            try
            {
                IShellLink link = (IShellLink)new ShellLink();
                link.SetDescription(description);
                link.SetPath(targetFolder);
                link.SetArguments(argument);
                link.SetIconLocation(iconPath, 0);
                var file = (System.Runtime.InteropServices.ComTypes.IPersistFile)link;

                file.Save(Path.Combine(destination, linkName), false);
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CreateShortCut2 : " + ex, "");
                return false;
            }
        }

        /// <summary>
        /// Returns true both when the file was deleted and when it did not exist, and false only
        /// when an exception is thrown.
        /// </summary>
        public static bool DeleteShortCut(string targetFolder, string targetName = "")
        {
            try
            {
                // An empty name falls back to "Telritor Installer.lnk", the name used by the first
                // CreateShortCut.
                string path = Path.Combine(targetFolder, string.IsNullOrEmpty(targetName) ? "Telritor Installer.lnk" : targetName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                    InstallerLog.WriteToLogFile("DeleteShortCut() : path: " + path, "");
                }
                else
                {
                    InstallerLog.WriteToLogFile("DeleteShortCut() : path not exist: " + path, "");
                }
                return true;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DeleteShortCut() : " + ex, "");
                return false;
            }

        }
    }


}
