/*
 * These static classes hold the values read from an update package's sections. Every piece of code
 * in the process that reads or fills them shares one copy. Each section carries its own Version
 * and Model fields.
 */
namespace TelteVan.Class
{
    // The sections of an update package's .xml file.

    public static class UPGRADE_FILE
    {
        public static string Name;
        public static string Version;
        public static string Level;
        public static string Model;
    }

    public static class MESSAGE
    {
        public static string Content;
        public static string Version;
        public static string Repeat;
        public static string Model;
    }

    public static class Hotfix
    {
        public static string Download;
        public static string Version;
        public static string Filename;
        public static string Model;
    }

    public static class HTTP
    {
        public static string Address;
        public static string Version;
        public static string Model;
    }
}
