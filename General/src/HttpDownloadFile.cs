/*
 * Downloads one file synchronously, blocking the calling thread, and reports failure as false with
 * a log line instead of an exception.
 */
using System;
using System.IO;
using System.Net.Http;

namespace General
{
    public class HttpDownloadFile
    {
        /// <summary>
        /// Saves the file at url to path; true when it was saved.
        /// </summary>
        public bool DownloadToFile(string url, string path)
        {
            try
            {
                // The system proxy is bypassed, so the request goes direct.
                using (var httpClient = new HttpClient(new HttpClientHandler() { UseProxy = false }))
                using (HttpResponseMessage response = httpClient.GetAsync(url).Result)
                {
                    // A non-success status throws here, before the file is created.
                    response.EnsureSuccessStatusCode();
                    using (FileStream fileStream = File.Create(path))
                    {
                        response.Content.CopyToAsync(fileStream).Wait();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to download. " + ex.Message);
                return false;
            }
        }
    }
}
