/*
 * Runs DownloadToFile against a local HttpListener. The listener sends a fixed body for
 * /native.bin and a 404 for anything else, and the test checks both the saved file and the false
 * result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using General;
using Xunit;

namespace General.Tests
{
    public class HttpDownloadFileTests
    {
        [Fact]
        public async Task DownloadToFile_SavesTheFile_AndA404GivesFalse()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string prefix = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task server = Task.Run(() =>
                {
                    // The server handles exactly two requests, one for each DownloadToFile call,
                    // and then its task ends.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath == "/native.bin")
                        {
                            byte[] body = Encoding.ASCII.GetBytes("bin data");
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        // Closing the response sends it. With no body written, the 404 goes out
                        // empty.
                        context.Response.Close();
                    }
                });

                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
                try
                {
                    var download = new HttpDownloadFile();
                    Assert.True(download.DownloadToFile(prefix + "native.bin", path));
                    Assert.Equal("bin data", File.ReadAllText(path));
                    // A 404 must give false rather than throw.
                    Assert.False(download.DownloadToFile(prefix + "missing.bin", path + ".2"));
                    // Waits at most ten seconds for the server loop to finish its two requests.
                    await server.WaitAsync(TimeSpan.FromSeconds(10));
                }
                finally
                {
                    // File.Delete does not throw for a missing file, so both deletes are harmless
                    // when a download never created its file.
                    File.Delete(path);
                    File.Delete(path + ".2");
                }
            }
        }
    }
}
