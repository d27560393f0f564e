namespace Telritor.Installer
{
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// Thin P/Invoke declarations for kernel32 and user32. DllImport binds by exported function
    /// name, so names and parameter types must match the Windows functions exactly. GetLastError
    /// reads the code the runtime saved after the last import declared with SetLastError. The
    /// user32 imports here are not, and return no error details, so a false from
    /// SetForegroundWindow or ShowWindow gives no reason. Windows may refuse a foreground change,
    /// so SetForegroundWindow can fail without any exception. The nCmdShow argument of ShowWindow
    /// takes the Windows SW_* show constants. IsIconic can be checked first, so a minimized window
    /// is restored before it gets focus.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Retrives information about last error from kernel process.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms679360%28v=vs.85%29.aspx
        /// </summary>
        /// <returns>Returns last error code.</returns>
        internal static int GetLastError()
        {
            // The runtime keeps the code of the last import declared with SetLastError; a direct
            // import of GetLastError could read a value the runtime has overwritten since.
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Returns handle of Foreground window of current window.
        /// </summary>
        /// <returns>Handle of Foreground window of current window.</returns>
        [DllImport("User32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Set use input focus to given window(handle)
        /// </summary>
        /// <param name="hWnd">Handle of window.</param>
        /// <returns>True if set focus to window., Errors are not returned.</returns>
        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The system synthesizes a keystroke.
        /// For full definition visit http://msdn.microsoft.com/en-us/library/windows/desktop/ms646304%28v=vs.85%29.aspx.
        /// </summary>
        /// <param name="bVk">A virtual-key code. The code must be a value in the range 1 to 254.</param>
        /// <param name="bScan">A hardware scan code for the key.</param>
        /// <param name="dwFlags">Controls various aspects of function operation.</param>
        /// <param name="dwExtraInfo">An additional value associated with the keystroke.</param>
        [DllImport("User32.dll")]
        internal static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        /// <summary>
        /// Sets the specified window's show state.
        /// </summary>
        /// <param name="handle">handle to the window.</param>
        /// <param name="nCmdShow">Controls how the window is to be shown.</param>
        [DllImport("User32.dll")]
        internal static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        /// <summary>
        /// Determines whether the specified window is minimized (iconic).
        /// </summary>
        /// <param name="handle">handle to the window.</param>
        /// <returns>true if window is minimized; otherwise false</returns>
        [DllImport("User32.dll")]
        internal static extern bool IsIconic(IntPtr handle);
    }
}
