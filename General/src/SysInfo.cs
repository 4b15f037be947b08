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
            return FileProcess.CreateFolderWithRoom(Path.Combine(Path.GetTempPath(), Constants.__FOLDER_NAME_COMPANY__), sizeMB);
        }
    }
}
