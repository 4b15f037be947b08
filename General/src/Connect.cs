/*
 * Network helpers for the update client: they post form data to the live-update endpoint and
 * return the reply text, download files, and read the current time from public time servers.
 * QueryServer is the entry point for posts: it builds a fresh client with CreateHttpClient and
 * hands it to PostToHttpClient. GenerateEncryptCode takes the time from GetNetworkTime, falls back
 * to the local clock, and hashes the resulting day with a fixed suffix. Network calls block on
 * task results, and most failures are reported and turned into an empty string, false or
 * DateTime.MinValue instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace General
{
    public class Connect
    {
        /// <summary>
        /// Endpoint that every PostToHttpClient call posts to; it is static and not readonly, so a
        /// change affects all later posts.
        /// </summary>
        private static string URL_LIVEUPDATE = "https://app.update-host.example/App/liveupdate";

        public Connect()
        {
        }

        /// <summary>
        /// Disposes the client passed by reference and replaces it with a new one that bypasses any
        /// proxy and sends the given Accept header. The old instance is disposed, so callers must
        /// not keep other references to it.
        /// </summary>
        internal static void CreateHttpClient(ref HttpClient httpClient,MediaTypeWithQualityHeaderValue headerMediaTypeValue)
        {
            if (httpClient != null)
            {
                httpClient.Dispose();
            }

            HttpClientHandler handler = new HttpClientHandler();
            handler.UseProxy = false;
            httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Accept.Add(headerMediaTypeValue);
        }

        /// <summary>
        /// Posts postData as application/x-www-form-urlencoded to the live-update endpoint and
        /// blocks until the body has been read. A non-success status, a network error or a timeout
        /// is logged and shown, and the method then returns an empty string, so an empty reply and
        /// a failure look the same to the caller.
        /// </summary>
        internal static string PostToHttpClient(List<KeyValuePair<string, string>> postData, ref HttpClient httpClient)
        {

            HttpContent httpCont = new FormUrlEncodedContent(postData);

            try
            {
                // Query URL and get reply
                HttpResponseMessage response = httpClient.PostAsync(URL_LIVEUPDATE, httpCont).Result;
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                // The server host name is replaced in the logged text, while ShowDebug still
                // receives the unchanged message.
                Helpers.Log("[ERROR]: "+ex.Message.Replace("app.update-host.example", "update server"));
                Helpers.ShowDebug(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Builds a daily code: the current date in the Taipei Standard Time zone, written as
        /// yyyyMMdd with en-US formatting and followed by a fixed suffix, is hashed with MD5 and
        /// returned as 32 lowercase hex characters. Any other party that computes the same code
        /// must use the same zone, format and suffix, and the value changes at midnight in that
        /// zone.
        /// </summary>
        internal static string GenerateEncryptCode()
        {
            // Waits up to one second for each server's reply; a MinValue result means no server
            // answered, and the local UTC clock is used instead.
            var networkDate = GetNetworkTime(timeout: 1000);

            using (MD5 md5 = MD5.Create())
            {
                var sourceByte = Encoding.UTF8.GetBytes(
                    TimeZoneInfo.ConvertTimeFromUtc(networkDate == DateTime.MinValue? DateTime.UtcNow:networkDate, TimeZoneInfo.FindSystemTimeZoneById("Taipei Standard Time")).ToString("yyyyMMdd", new CultureInfo("en-us"))
                    + "SHARED_SECRET_PLACEHOLDER");

                Byte[] targetBytes = md5.ComputeHash(sourceByte);

                StringBuilder s = new StringBuilder();
                for (int i = 0; i < targetBytes.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, so 0x0A becomes "0a" and the
                    // 16 hash bytes give 32 characters.
                    s.Append(targetBytes[i].ToString("x2"));
                }

                return s.ToString();
            }
        }

        /// <summary>
        /// Creates a proxy-free client that asks for multipart/form-data, posts once and disposes
        /// the client; the reply is the body text, or an empty string on failure.
        /// </summary>
        internal static string QueryServer(List<KeyValuePair<string,string>> postData)
        {
            // This first instance only fills the reference: CreateHttpClient disposes it and
            // assigns the client that is actually used.
            HttpClient httpClient = new HttpClient();
            CreateHttpClient(
                 ref httpClient,
                 new MediaTypeWithQualityHeaderValue("multipart/form-data")
                 );

            string reply = PostToHttpClient(postData, ref httpClient);
            httpClient.Dispose();
            return reply;

        }

        /// <summary>
        /// Downloads driver.Link into tempFolderPath + filename only while the driver is still
        /// NotDownload, and marks it DownloadCompleted after the copy finishes. The two paths are
        /// joined by plain concatenation, so tempFolderPath must end with a separator. On failure
        /// the status stays NotDownload and anything already written stays in the file, which
        /// File.Create truncates on the next attempt.
        /// </summary>
        internal static void Download(Driver driver,string tempFolderPath,string filename)
        {
            Stream fileStream;
            if (driver.CurrentStatus == Driver.ProcessStatus.NotDownload)
            {
                try
                {
                    fileStream = File.Create(tempFolderPath + filename);

                    try
                    {
                        // The handler disables proxy use, and reading Result blocks until the
                        // response stream is available.
                        using (var httpClient = new HttpClient(new HttpClientHandler() { UseProxy = false }))
                        using (Stream responseStream = httpClient.GetStreamAsync(driver.Link).Result)
                            responseStream.CopyTo(fileStream);

                        fileStream.Flush();
                        fileStream.Close();

                        driver.CurrentStatus = Driver.ProcessStatus.DownloadCompleted;
                    }
                    catch (Exception ex)
                    {
                        fileStream.Flush();
                        fileStream.Close();

                        Helpers.ShowDebug(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Helpers.ShowDebug(ex.Message);
                }
            }
            

        }

        /// <summary>
        /// Downloads url straight to downloadFilename with a proxy-free WebClient and returns true
        /// on success or false on any exception.
        /// </summary>
        internal static bool StartDownload(string url, string tempFolderPath, string downloadFilename)
        {
            bool bDownloadSuccess;

            using (var mywebclient = new WebClient { Proxy = null })
            {
                try
                {
                    mywebclient.DownloadFile(url,
                                             downloadFilename);
                    bDownloadSuccess = true;
                }
                catch (Exception ex)
                {
                    Helpers.ShowDebug(ex.Message);
                    bDownloadSuccess = false;
                }
            }

            return bDownloadSuccess;

        }

        #region Time Server

        /// <summary>
        /// Asks each server in list order over the TCP daytime service on port 13 and returns the
        /// first usable reply; the servers are tried one after another, not raced. Returns
        /// DateTime.MinValue if no server gives a usable reply. The reply is split on single
        /// spaces, and it is used only if it has at least six fields and the sixth field is "0".
        /// </summary>
        public static DateTime GetFastestNISTDate(bool ConvertToLocalTime = false)
        {
            DateTime dateTime = DateTime.MinValue;

            string[] servers = {"time.windows.com", "time.nist.gov", "time-nw.nist.gov",
                                "time-a.nist.gov", "time-b.nist.gov"};

            foreach (string server in servers)
            {
                try
                {
                    string ret = string.Empty;

                    using (var reader = new StreamReader(new TcpClient(server, 13).GetStream()))
                    {
                        ret = reader.ReadToEnd();
                    }

                    if (!string.IsNullOrEmpty(ret))
                    {
                        string[] words = ret.Split(' ');
                        // Field 1 is a date with a two-digit year split on '-', and field 2 a time
                        // split on ':'; 2000 is added to the year, and the resulting DateTime has
                        // an unspecified Kind, which ToLocalTime treats as UTC.
                        if (words.Length >= 6 && words[5] == "0")
                        {
                            string[] d = words[1].Split('-');
                            string[] t = words[2].Split(':');
                            var utcDateTime = new DateTime(Convert.ToInt32(d[0]) + 2000,
                                                           Convert.ToInt32(d[1]), Convert.ToInt32(d[2]),
                                                           Convert.ToInt32(t[0]), Convert.ToInt32(t[1]),
                                                           Convert.ToInt32(t[2]));

                            if (ConvertToLocalTime)
                            {
                                dateTime = utcDateTime.ToLocalTime();
                            }
                            else
                            {
                                dateTime = utcDateTime;
                            }
                            return dateTime;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Helpers.ShowDebug(exception.Message,true);
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Get current time from a time server by ntp protocol
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNetworkTime(int timeout = 1000, bool ConvertToLocalTime = false)
        {
            // Sends one NTP client request to each server in turn and returns the transmit time of
            // the first reply as UTC, or DateTime.MinValue when every server fails.
            DateTime dateTime = DateTime.MinValue;

            string[] servers = new string[] {"time.windows.com","time.nist.gov","wwv.nist.gov",
                                            "time-c.nist.gov","time-d.nist.gov"};

            foreach (string server in servers)
            {
                try
                {
                    var ntpData = new byte[48];

                    //Setting the Leap Indicator, Version Number and Mode values
                    ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

                    // Uses the first IPv4 address; if there is none, the IPEndPoint constructor
                    // throws and the loop moves on to the next server. The DNS lookup is not bound
                    // by timeout.
                    var serverAddress = Array.Find(Dns.GetHostEntry(server).AddressList, address => address.AddressFamily == AddressFamily.InterNetwork);
                    var endPoint = new IPEndPoint(serverAddress, 123);

                    using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        socket.Connect(endPoint);
                        // The timeout bounds only Receive; a reply that arrives too late makes
                        // Receive throw, and the next server is tried.
                        socket.ReceiveTimeout = timeout;
                        socket.Send(ntpData);
                        socket.Receive(ntpData);
                        socket.Close();

                        //Offset to get to the "Transmit Timestamp" field (time at which the reply 
                        //departed the server for the client, in 64-bit timestamp format."
                        ulong intPart = BitConverter.ToUInt32(ntpData, 40);

                        //and get the fractional part
                        ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                        //SwapEndianness: is very import for reading 64bits Big Ending value.
                        ulong intPartSwapEndianness = SwapEndianness(intPart);
                        // Bytes 40 to 43 count whole seconds since the start of 1900, and bytes 44
                        // to 47 hold a fraction in units of 1/2^32 second. Example: a fraction of
                        // 0x80000000 adds 2147483648 * 1000 / 4294967296 = 500 ms to seconds *
                        // 1000 in the formula below.
                        fractPart = SwapEndianness(fractPart);
                        //convert them to milliseconds
                        //and **UTC** time and return it.
                        ulong milliseconds = (intPartSwapEndianness * 1000 + (fractPart * 1000) / 0x100000000L);

                        //UTC time:
                        var utcDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                        // The 1900 base date is created with Kind Utc, so the result is UTC unless
                        // ConvertToLocalTime is set.
                        dateTime = utcDateTime;
                        if (ConvertToLocalTime)
                        {
                            dateTime = utcDateTime.ToLocalTime();
                        }
                        return dateTime;
                    }
                }
                catch (Exception exception)
                {
                    Helpers.ShowDebug(exception.Message, true);
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Reverses the byte order of a 32-bit value.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private static uint SwapEndianness(ulong x)
        {
            // Only the low 32 bits of x are used; for example, 0x11223344 becomes 0x44332211.
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        #endregion
    }
}
