using System.IO;

namespace TelteVan.Class
{
    public static class AllFilePath
    {
        /// <summary>
        /// The folder of the update packages; MainDialog points Chinese (simplified) systems at
        /// the download-cn host.
        /// </summary>
        public static string Http = "https://download.example/uti_exe/";

        public static string TempFolderPath(string apName)
        {
            return Path.Combine(Path.GetTempPath(), "PELRAVEL", apName);
        }
    }
}
