using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace General
{
    internal class OSversion
    {
        public const int ERROR_OLD_WIN_VERSION = 1150;

        public struct OSVERSIONINFOEX
        {
            //using API method RtlVerifyVersionInfo to detect the version information
            //MSDN Microsoft Developer Study
            //http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public UInt16 wServicePackMajor;
            public UInt16 wServicePackMinor;
            public UInt16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        //The Condition operation(and is default)
        //http://msdn.microsoft.com/en-us/library/windows/desktop/ms725494(v=vs.85).aspx

        //The operator to compare pruduct, maybe need other operator to extend
        public enum conditionMask : byte
        {
            VER_EQUAL = 1,
            VER_GREATER,
            VER_GREATER_EQUAL,
            VER_LESS,
            VER_LESS_EQUAL,
            VER_AND,
            VER_OR
        };

        //The version information of OS which want to compare or verify
        //http://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx
        public enum typeMask : uint
        {
            VER_MINORVERSION = 0x0000001,
            VER_MAJORVERSION = 0x0000002,
            VER_BUILDNUMBER = 0x0000004,
            VER_PLATFORMID = 0x0000008,
            VER_SERVICEPACKMINOR = 0x0000010,
            VER_SERVICEPACKMAJOR = 0x0000020,
            VER_SUITENAME = 0x0000040,
            VER_PRODUCT_TYPE = 0x0000080
        }

        //API method for detecting the version information
        //http://msdn.microsoft.com/en-us/library/windows/desktop/ms725492(v=vs.85).aspx
        [DllImport("kernel32.dll", EntryPoint = "VerifyVersionInfo", SetLastError = true)]
        private static extern bool VerifyVersionInfo([In] ref OSVERSIONINFOEX lpVersionInfo,
                                                      UInt32 dwTypeMask,
                                                       UInt64 dwlConditionMask);

        //API method for detecting operator
        [DllImport("kernel32.dll", EntryPoint = "VerSetConditionMask")]
        private static extern UInt64 VerSetConditionMask(UInt64 dwlConditionMask,
                                                       UInt32 dwTypeBitMask,
                                                       byte dwConditionMask);

        public static bool RunningOnWinBlue()
        {
            OSVERSIONINFOEX OSversion = new OSVERSIONINFOEX();

            // The size field must be set, or VerifyVersionInfo rejects the structure.
            OSversion.dwOSVersionInfoSize = Marshal.SizeOf(OSversion);
            OSversion.dwMajorVersion = 6;
            OSversion.dwMinorVersion = 3;

            ulong dwlConditionMask = 0;
            // VER_GREATER_EQUAL makes the check version ≥ 6.3, which means Windows
            // 8.1 or later, not only 8.1. Without an application manifest, later Windows versions
            // may report 6.2 and fail this check.
            dwlConditionMask = VerSetConditionMask(dwlConditionMask, (uint)typeMask.VER_MAJORVERSION, (byte)conditionMask.VER_GREATER_EQUAL);
            dwlConditionMask = VerSetConditionMask(dwlConditionMask, (uint)typeMask.VER_MINORVERSION, (byte)conditionMask.VER_GREATER_EQUAL);

            return VerifyVersionInfo(ref OSversion,
                                          (UInt32)(typeMask.VER_MAJORVERSION
                                          | typeMask.VER_MINORVERSION), dwlConditionMask);
        }


        /// <summary>
        /// The parameter is not used; it only sets this overload apart. Returns 1 on success, 0
        /// when the OS is too old (error 1150), and -1 on any other error.
        /// </summary>
        public static int RunningOnWinBlue(int dummy)
        {
            if (RunningOnWinBlue())
            {
                return 1;
            }
            else if (Marshal.GetLastWin32Error() == ERROR_OLD_WIN_VERSION)
            {
                return 0;
            }
            else
            {
                // reserved for other errors
                return -1;
            }
        }
    }
}
