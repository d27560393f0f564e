using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using Telritor.Helpers;

namespace Telritor.Installer
{
    /// <summary>
    /// Brings a window to the front through NativeMethods: a minimized window is restored first,
    /// then made the foreground window.
    /// </summary>
    public static class NativeHelper
    {
        /// <summary>
        /// SW_RESTORE: activates and displays a minimized window in its original size.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Waits up to 5 s for the started process to show its main window.
        /// </summary>
        public static void SetProcessWindowInForeground(Process process)
        {
            try
            {
                if (process == null)
                {
                    return;
                }
                process.WaitForInputIdle(5000);
                process.Refresh();
                SetWindowInForeground(process.MainWindowHandle);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("SetProcessWindowInForeground : " + ex, InstallerLog.LogFileName);
            }
        }

        public static void ShowOnTop(Window window)
        {
            try
            {
                SetWindowInForeground(new WindowInteropHelper(window).Handle);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("ShowOnTop : " + ex, InstallerLog.LogFileName);
            }
        }

        private static void SetWindowInForeground(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            if (NativeMethods.IsIconic(handle))
            {
                NativeMethods.ShowWindow(handle, SW_RESTORE);
            }
            NativeMethods.SetForegroundWindow(handle);
        }
    }
}
