using System;
using System.IO;
using Ionic.Crc;
using Ionic.Zip;

namespace General
{
    /// <summary>
    /// The folders and files of a download: root\Name holds the downloaded File and what it unpacks.
    /// </summary>
    public static class FileProcess
    {
        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// True when the file's CRC-32, as 8 hex digits, is crc (case ignored).
        /// </summary>
        public static bool IsCrc32Match(string path, string crc)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return new CRC32().GetCrc32(stream).ToString("X8").Equals(crc.Trim(), StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes root\Name; "" when it cannot be made or the disk lacks the driver's SizeInt MB.
        /// </summary>
        public static string CreateTempFolder(Driver driver, string root)
        {
            return CreateFolderWithRoom(CombinePath(root, driver.Name), driver.SizeInt);
        }

        /// <summary>
        /// Makes the folder; "" when it cannot be made or its disk lacks sizeMB.
        /// </summary>
        internal static string CreateFolderWithRoom(string folder, int sizeMB)
        {
            try
            {
                if (new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace < (long)sizeMB * 1024 * 1024)
                    return "";
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to create folder. " + ex.Message);
                return "";
            }
        }

        public static void DeleteFolder(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to delete folder. " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the driver's folder, never the root (which may be a folder the user picked).
        /// </summary>
        public static void DeleteFolder(Driver driver, string root, string folder)
        {
            string driverFolder = string.IsNullOrEmpty(folder) ? CombinePath(root, driver.Name) : folder;
            if (!Path.GetFullPath(driverFolder).TrimEnd('\\', '/').Equals(Path.GetFullPath(root).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                DeleteFolder(driverFolder);
        }

        /// <summary>
        /// Unpacks root\Name\File into root\Name and sets StatusUnzipFinish.
        /// </summary>
        public static void Unzip(Driver driver, string root)
        {
            string folder = CombinePath(root, driver.Name);
            using (ZipFile zip = ZipFile.Read(CombinePath(folder, driver.File)))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
            driver.CurrentStatus = Driver.ProcessStatus.StatusUnzipFinish;
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            Directory.CreateDirectory(destDirName);

            foreach (FileInfo file in dir.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                {
                    DirectoryCopy(subdir.FullName, Path.Combine(destDirName, subdir.Name), copySubDirs);
                }
            }
        }
    }
}
