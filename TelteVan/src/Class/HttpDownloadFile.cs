using System;
using System.IO;
using System.Net.Http;

namespace TelteVan.Class
{
    public class HttpDownloadFile
    {
        private long received;
        private long total;
        private volatile bool saved;

        /// <summary>
        /// Saves the file at url to path; true when it was saved.
        /// </summary>
        public bool DownloadToFile(string url, string path)
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (HttpResponseMessage response = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    response.EnsureSuccessStatusCode();
                    total = response.Content.Headers.ContentLength ?? 0;
                    using (Stream input = response.Content.ReadAsStreamAsync().Result)
                    using (FileStream output = File.Create(path))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            received += read;
                        }
                    }
                }
                saved = true;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Received bytes over total bytes, at most 0.99 until the file is saved and closed, then 1;
        /// NaN before the size is known.
        /// </summary>
        public double GetProgress()
        {
            if (saved)
                return 1;
            return total > 0 ? Math.Min((double)received / total, 0.99) : double.NaN;
        }
    }
}
