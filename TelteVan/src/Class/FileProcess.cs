/*
 * Small helpers for the update flow. CheckToFile asks a URL for its response headers and reports
 * whether the status was a success. Unzip extracts an archive into a folder, and CreateFolder and
 * DeleteFolder make and remove directories. The methods share no state and can be called in any
 * order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;

namespace TelteVan.Class
{
    public static class FileProcess
    {
        /// <summary>
        /// Whether the file exists on the server.
        /// </summary>
        public static bool CheckToFile(string url, bool useProxy)
        {
            try
            {
                // The system default proxy is used only when useProxy is true. ResponseHeadersRead
                // means only the headers are awaited, so the file's body is never downloaded. The
                // check gives up after 15 seconds.
                using (var httpClient = new HttpClient(new HttpClientHandler { UseProxy = useProxy, Proxy = useProxy ? WebRequest.DefaultWebProxy : null }) { Timeout = TimeSpan.FromSeconds(15) })
                using (HttpResponseMessage response = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a bad URL, a timeout or no network, reads the same as the
                // file not being there.
                return false;
            }
        }

        public static void Unzip(string zipFile, string folder)
        {
            // The true argument overwrites files already in the folder instead of failing on them.
            ZipFile.ExtractToDirectory(zipFile, folder, true);
        }

        public static void CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public static void DeleteFolder(string folder)
        {
            try
            {
                // Any error while deleting is swallowed, so a folder that is locked or in use can
                // remain afterwards.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception) { }
        }
    }
}
