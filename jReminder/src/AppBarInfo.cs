/*
 * Checks that the shell's taskbar exists and answers a position query. It finds the Shell_TrayWnd
 * window, then sends ABM_GETTASKBARPOS through SHAppBarMessage with an APPBARDATA. The rectangle
 * and edge the shell writes back are not kept; only success is returned.
 */
using System;
using System.Runtime.InteropServices;

namespace jReminder
{
    /// <summary>
    /// The shell's taskbar, asked through SHAppBarMessage.
    /// </summary>
    public class AppBarInfo
    {
        private const uint ABM_GETTASKBARPOS = 0x00000005;

        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure declares them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("shell32.dll")]
        private static extern UIntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// True when the shell's taskbar is found and tells its position.
        /// </summary>
        public bool GetSystemTaskBarPosition()
        {
            APPBARDATA data = new APPBARDATA();
            // SHAppBarMessage expects cbSize to hold the structure's marshaled size.
            data.cbSize = Marshal.SizeOf(data);
            data.hWnd = FindWindow("Shell_TrayWnd", null);
            // The && skips the message when no taskbar window was found. A zero return from the
            // message counts as failure.
            return data.hWnd != IntPtr.Zero && SHAppBarMessage(ABM_GETTASKBARPOS, ref data) != UIntPtr.Zero;
        }
    }
}
