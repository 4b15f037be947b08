using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace TelteVan.Class
{
    public static class cfunction
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        public static bool IsConnectedToInternet()
        {
            int description;
            return InternetGetConnectedState(out description, 0);
        }

        /// <summary>
        /// Runs the file with the arguments and waits for it to exit.
        /// </summary>
        public static void ExecuteShellCommand(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = true }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// An image from this program's own resources. The URI names no assembly, since this one
        /// is not named after its project (assemblyName).
        /// </summary>
        public static BitmapImage GetImageSource(string assemblyName, string folder, string file)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + folder + "/" + file));
        }

        /// <summary>
        /// True when the package's Model names this machine's product, or is "ALL".
        /// </summary>
        public static bool CheckModelName(string model)
        {
            if (string.IsNullOrEmpty(model))
                return false;
            string product = "";
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Name FROM Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        product = Convert.ToString(obj["Name"]).Trim();
                        break;
                    }
                }
            }
            catch { }

            foreach (string name in model.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name.Trim().Equals("ALL", StringComparison.OrdinalIgnoreCase) || name.Trim().Equals(product, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
