using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Notice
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
        /// The date part only, so that days compare equal.
        /// </summary>
        public static DateTime ConvertDateTo_Tw(DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// An image from the named assembly's resources.
        /// </summary>
        public static BitmapImage GetImageSource(string assemblyName, string folder, string file)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + assemblyName + ";component/" + folder + "/" + file));
        }
    }
}
