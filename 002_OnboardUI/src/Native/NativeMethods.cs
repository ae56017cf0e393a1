/*
 * Declares two user32.dll calls: FindWindow returns a window handle, or IntPtr.Zero when none
 * matches, and SendMessage sends that window a message such as WM_CLOSE.
 */
using System;
using System.Runtime.InteropServices;

namespace Onboard.UI.Native
{
    public static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error explain a zero result.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }

    public static class WindowMessage
    {
        public const int WM_CLOSE = 0x0010;
    }
}
