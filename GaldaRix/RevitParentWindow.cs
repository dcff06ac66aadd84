using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GaldaRix
{
    /// <summary>
    /// Extension methods that parent WPF dialogs to the host window and strip caption buttons by
    /// editing the native window style bits.
    /// </summary>
    public static class RevitParentWindow
    {
        private const Int32 GWL_STYLE = -0x10;
        private const Int32 WS_MAXIMIZEBOX = 0x00010000;
        private const Int32 WS_MINIMIZEBOX = 0x00020000;
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern Int32 GetWindowLong(IntPtr hwnd, Int32 index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]

        private static extern Int32 SetWindowLong(IntPtr hwnd, Int32 index, Int32 value);
        /// <summary>
        /// The owner is taken from the current process's main window, so this only parents
        /// correctly when called inside the host process after its main window exists.
        /// </summary>
        public static void SetRevitAsParent(this Window window)
        {
            // Get Revit HWND
            IntPtr parentHwnd = Process.GetCurrentProcess().MainWindowHandle;

            // Get current window IntPtr
            IntPtr winHwnd = new WindowInteropHelper(window) { Owner = parentHwnd }.Handle;

            // Get window style bits
            Int32 style = GetWindowLong(winHwnd, GWL_STYLE);

            // Clear out unwanted stuff.  Note that this also clears the minimize/maximize buttons properties
            SetWindowLong(winHwnd, GWL_STYLE, style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        public static void HideMinimizeMaximizeButton(this Window window)
        {
            // Call after the window has a native handle, e.g. from SourceInitialized; before that
            // Handle is zero.
            IntPtr winHwnd = new WindowInteropHelper(window).Handle;

            // Get window style bits
            Int32 style = GetWindowLong(winHwnd, GWL_STYLE);

            // Clear maximize && minimize bits
            SetWindowLong(winHwnd, GWL_STYLE, style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Leaves the maximize button in place; only the minimize bit is cleared.
        /// </summary>
        public static void HideMinimizeButton(this Window window)
        {
            IntPtr winHwnd = new WindowInteropHelper(window).Handle;

            // Get window style bits
            Int32 style = GetWindowLong(winHwnd, GWL_STYLE);

            // Clear minimize bit
            SetWindowLong(winHwnd, GWL_STYLE, style & ~WS_MINIMIZEBOX);
        }
    }
}
