using System;
using System.Runtime.InteropServices;

namespace General
{
    public static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessageW(string lpString);

        /// <summary>
        /// 0, the call's own failure value, where there is no user32 (Constants is read on Linux
        /// by the tests).
        /// </summary>
        public static uint RegisterWindowMessage(string lpString)
        {
            try
            {
                return RegisterWindowMessageW(lpString);
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
