/*
 * Maps a KnownFolder value to its folder id and asks the shell for that folder's current path.
 */
using System;
using System.Runtime.InteropServices;

namespace KnownFolderPaths
{
    public enum KnownFolder
    {
        Profile
    }

    public static class KnownFolders
    {
        /// <summary>
        /// Indexed by the enum's integer value, so entries must stay in KnownFolder's order.
        /// </summary>
        private static readonly Guid[] folderIds = { new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173") };

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The shell's path of a known folder.
        /// </summary>
        public static string GetPath(KnownFolder knownFolder)
        {
            IntPtr pathPtr;
            int result = SHGetKnownFolderPath(folderIds[(int)knownFolder], 0, IntPtr.Zero, out pathPtr);
            if (result < 0)
                Marshal.ThrowExceptionForHR(result);
            try
            {
                return Marshal.PtrToStringUni(pathPtr);
            }
            finally
            {
                // The shell allocates the returned string with the COM task allocator. It is freed
                // here even when the conversion throws.
                Marshal.FreeCoTaskMem(pathPtr);
            }
        }
    }
}
