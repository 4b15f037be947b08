using System;
using System.IO;

namespace General
{
    public static class SysInfo
    {
        /// <summary>
        /// The temp folder's company subfolder, made when missing; "" when the disk lacks sizeMB.
        /// </summary>
        public static string GetTempFolderPath(int sizeMB)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), Constants.__FOLDER_NAME_COMPANY__);
                if (new DriveInfo(Path.GetPathRoot(folder)).AvailableFreeSpace < (long)sizeMB * 1024 * 1024)
                    return "";
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to get temp folder. " + ex.Message);
                return "";
            }
        }
    }
}
