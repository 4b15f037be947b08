using System.Drawing;

namespace jReminder.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The tray icon, embedded as Properties\remind.ico.
        /// </summary>
        internal static Icon remind
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("jReminder.Properties.remind.ico")); }
        }
    }
}
