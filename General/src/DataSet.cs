/*
 * Gathers this machine's model, serial, OS, UI language, processor generation and manufacturer
 * match once, in the constructor, mostly from WMI, and then serves them unchanged. It also keeps
 * the list of updates the server offers. CheckForDriverAndAppUpdates replaces one category's
 * entries with the server's JSON answer and compares each against the version the registry's
 * uninstall entries show. IsSuccessfullyInstalled uses the same registry lookup after an install.
 * The history list is read from its data file at construction. The other data files are read or
 * written only when their Load and Save methods are called, all as indented JSON in the settings
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace General
{
    /// <summary>
    /// This machine's facts, read once, and the lists of updates with their data files.
    /// </summary>
    public class DataSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Used as InstalledVersion when no uninstall entry matches. It compares unequal to a
        /// server DisplayVersion such as 2.1, so the driver is offered for download.
        /// </summary>
        private const string NotInstalled = "Not installed";

        /// <summary>
        /// Searched in this order: the native uninstall list first, then the list where 32-bit
        /// programs register on 64-bit Windows. A key missing on this machine is skipped.
        /// </summary>
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DataSet()
        {
            // Each WMI read yields "" rather than null or an exception when the query fails or the
            // property is empty, so the string facts below can be split and searched without null
            // checks.
            MarketingName = ReadWmi("Win32_ComputerSystemProduct", "Name");
            SerialNumber = ReadWmi("Win32_ComputerSystemProduct", "IdentifyingNumber");
            OSType = ReadWmi("Win32_OperatingSystem", "Caption");
            OSBuildVersion = ReadWmi("Win32_OperatingSystem", "BuildNumber");
            UiLanguage = CultureInfo.CurrentUICulture.Name;
            IntelProcessorGeneration = GetIntelProcessorGeneration(ReadWmi("Win32_Processor", "Name"));
            string manufacturer = ReadWmi("Win32_ComputerSystem", "Manufacturer");
            // True when the manufacturer text contains any entry of the constant list, compared
            // case-sensitively.
            IsPelravelProduct = Constants.__MANUFACTURER_LIST__.Any(m => manufacturer.Contains(m));

            // Names of three words or more split into the first word and the rest, and shorter
            // names stay whole in segment 1. For example, "Alpha 15 Pro" gives "Alpha" and "15
            // Pro", while "Alpha 15" gives "Alpha 15" and "".
            string[] words = MarketingName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ModelNameSegment1 = words.Length > 2 ? words[0] : MarketingName;
            // Cutting at the first word's length works because ReadWmi trimmed MarketingName, so
            // it starts with that word.
            ModelNameSegment2 = words.Length > 2 ? MarketingName.Substring(words[0].Length).Trim() : "";

            // Only the history is loaded here. Hotfixes wait for LoadNewHotfixFromFile, so
            // HotfixLst_NeedToBeUpdated stays null until then.
            DrvLst_InHistory = LoadFromFile(Constants.__FN_DAT_UPDATE_HISTORY_LIST__);
        }

        #region Machine facts

        public string MarketingName { get; private set; }
        public string ModelNameSegment1 { get; private set; }
        public string ModelNameSegment2 { get; private set; }
        public string SerialNumber { get; private set; }
        /// <summary>
        /// Another name for SerialNumber, read live from it.
        /// </summary>
        public string ProductSerialNumber { get { return SerialNumber; } }
        public string OSType { get; private set; }
        public string OSBuildVersion { get; private set; }
        /// <summary>The current UI culture's name, sent to the update server as lang.</summary>
        public string UiLanguage { get; private set; }
        public int IntelProcessorGeneration { get; private set; }
        public bool IsPelravelProduct { get; private set; }
        /// <summary>
        /// Plain property with no change notification, unlike IsDebugging.
        /// </summary>
        public string DownloadURL { get; set; }

        private bool _isDebugging;
        public bool IsDebugging
        {
            get { return _isDebugging; }
            set
            {
                _isDebugging = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("IsDebugging");
            }
        }

        /// <summary>
        /// The first value of a WMI class's property, or "" when WMI fails.
        /// </summary>
        private static string ReadWmi(string className, string property)
        {
            try
            {
                // The property name is put into the WQL text as given, so it must be a plain
                // property name of the class.
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT " + property + " FROM " + className))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Only the first instance counts, so on a machine with several processors
                        // the first one's name is used.
                        return Convert.ToString(obj[property]).Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// From an Intel Core processor name: i7-7700HQ gives 7, i7-10750H and i7-1065G7 give 10; 0 when none.
        /// </summary>
        internal static int GetIntelProcessorGeneration(string processorName)
        {
            // A null processorName is read as "", which gives 0. The \b keeps the i from matching
            // inside a longer word.
            Match match = Regex.Match(processorName ?? "", @"\bi[3579]-(\d{4,5})");
            if (!match.Success)
                return 0;
            string model = match.Groups[1].Value;
            // Five-digit models, and four-digit models starting with 1, take two digits as the
            // generation; others take one. For example, i5-8250U gives model 8250 and generation
            // 8.
            return int.Parse(model.Substring(0, model.Length == 5 || model[0] == '1' ? 2 : 1));
        }

        #endregion

        #region Update lists

        private ObservableCollection<Driver> _drvLst_NeedToBeUpdated = new ObservableCollection<Driver>();
        /// <summary>
        /// Replacing the whole collection notifies bindings through this property, while changes to
        /// its items in place are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Driver> DrvLst_NeedToBeUpdated
        {
            get { return _drvLst_NeedToBeUpdated; }
            set
            {
                _drvLst_NeedToBeUpdated = value;
                OnPropertyChanged("DrvLst_NeedToBeUpdated");
            }
        }

        /// <summary>
        /// Read from the history data file at construction; never null, as LoadFromFile returns an
        /// empty list on any failure.
        /// </summary>
        public List<Driver> DrvLst_InHistory { get; set; }

        public List<Driver> HotfixLst_NeedToBeUpdated { get; set; }

        /// <summary>
        /// Replaces the category's items with the server's answer, a JSON array of drivers, and
        /// marks those whose installed version differs from the server's.
        /// </summary>
        public void CheckForDriverAndAppUpdates(string json, Driver.DriverCategory category)
        {
            // A JSON null answer becomes an empty list, so the category's old items are still
            // removed and none are added.
            List<Driver> drivers = JsonConvert.DeserializeObject<List<Driver>>(json) ?? new List<Driver>();

            // ToList takes a copy first, since removing from the collection while enumerating it
            // would throw. Only items of this category go, so a Driver call followed by a Utility
            // call keeps both groups.
            foreach (var old in DrvLst_NeedToBeUpdated.Where(x => x.Category == category.ToString()).ToList())
            {
                DrvLst_NeedToBeUpdated.Remove(old);
            }

            for (int i = 0; i < drivers.Count; i++)
            {
                Driver driver = drivers[i];
                // Category is stored as the enum's name, such as "Utility", which is what the
                // removal above matches on.
                driver.Category = category.ToString();
                // The first server entry of each category is flagged, giving one flagged item per
                // category as long as each category is loaded through this method.
                driver.IsFirstItemInGroup = i == 0;
                driver.InstalledVersion = GetInstalledVersion(driver);
                // A plain text inequality: installed "Not installed" against server "2.1" gives
                // true, and "2.1" against "2.1" gives false.
                driver.ServerHasNewerVersion = driver.InstalledVersion != driver.DisplayVersion;
                driver.IsShowingDownloadButton = driver.ServerHasNewerVersion;
                DrvLst_NeedToBeUpdated.Add(driver);
            }
        }

        /// <summary>
        /// True when the uninstall keys now show the driver's DisplayVersion.
        /// </summary>
        public bool IsSuccessfullyInstalled(Driver driver)
        {
            // Reads the registry again rather than the stored InstalledVersion, so it reflects an
            // install made after the list was built.
            return GetInstalledVersion(driver) == driver.DisplayVersion;
        }

        /// <summary>
        /// The DisplayVersion of the driver's uninstall key, found by Guid, else by DisplayName;
        /// "Not installed" when there is none.
        /// </summary>
        private static string GetInstalledVersion(Driver driver)
        {
            try
            {
                // A Guid match is tried first when a Guid is given. If no key by that name has a
                // DisplayVersion, the DisplayName match is tried, and NotInstalled ends the chain.
                return (string.IsNullOrEmpty(driver.Guid) ? null : FindDisplayVersion((subKeyName, app) => string.Equals(subKeyName, driver.Guid, StringComparison.OrdinalIgnoreCase)))
                       ?? FindDisplayVersion((subKeyName, app) => string.Equals(Convert.ToString(app.GetValue("DisplayName")), driver.Name, StringComparison.OrdinalIgnoreCase))
                       ?? NotInstalled;
            }
            catch (Exception)
            {
                // Any registry error, such as denied access, counts as not installed rather than
                // failing the whole update check.
                return NotInstalled;
            }
        }

        /// <summary>
        /// Returns the DisplayVersion of the first uninstall subkey, across both lists, that
        /// isDriversKey accepts and that has a DisplayVersion. It returns null when there is none,
        /// so GetInstalledVersion can chain with ??.
        /// </summary>
        private static string FindDisplayVersion(Func<string, RegistryKey, bool> isDriversKey)
        {
            foreach (string keyPath in UninstallKeys)
            {
                using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (uninstall == null)
                        continue;
                    foreach (string subKeyName in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey app = uninstall.OpenSubKey(subKeyName))
                        {
                            // A matching key without a DisplayVersion is passed over, and the
                            // search goes on.
                            if (app != null && isDriversKey(subKeyName, app) && app.GetValue("DisplayVersion") != null)
                                return app.GetValue("DisplayVersion").ToString();
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Data files

        /// <summary>
        /// Never returns null: a missing file, unreadable JSON or a file holding null all give an
        /// empty list, and read errors are logged.
        /// </summary>
        private static List<Driver> LoadFromFile(string fileName)
        {
            try
            {
                string path = Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, fileName);
                if (File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<List<Driver>>(File.ReadAllText(path)) ?? new List<Driver>();
                }
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to read " + fileName + ". " + ex.Message);
            }
            return new List<Driver>();
        }

        /// <summary>
        /// Creates the settings folder if needed and overwrites the whole file; failures are
        /// logged, never thrown.
        /// </summary>
        private static void SaveToFile(string fileName, List<Driver> drivers)
        {
            try
            {
                Directory.CreateDirectory(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
                File.WriteAllText(Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, fileName), JsonConvert.SerializeObject(drivers, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to write " + fileName + ". " + ex.Message);
            }
        }

        public void SaveStoredUpdatesToFile(List<Driver> drivers)
        {
            SaveToFile(Constants.__FN_DAT_UPDATE_NEW_LIST__, drivers);
        }

        /// <summary>
        /// Returns a fresh list without storing it on this object.
        /// </summary>
        public List<Driver> LoadStoredUpdatesFromFile()
        {
            return LoadFromFile(Constants.__FN_DAT_UPDATE_NEW_LIST__);
        }

        public void SaveUpdateProgressToFile(List<Driver> drivers)
        {
            SaveToFile(Constants.__FN_DAT_UPDATE_PROGRESS__, drivers);
        }

        public void SaveUpdateHistoryToFile(List<Driver> drivers)
        {
            SaveToFile(Constants.__FN_DAT_UPDATE_HISTORY_LIST__, drivers);
        }

        public void LoadNewHotfixFromFile()
        {
            // Replaces the property with a new list on each call.
            HotfixLst_NeedToBeUpdated = LoadFromFile(Constants.__FN_DAT_HOTFIX_NEW_LIST__);
        }

        public void SaveNewHotfixToFile(List<Driver> drivers)
        {
            SaveToFile(Constants.__FN_DAT_HOTFIX_NEW_LIST__, drivers);
        }

        #endregion
    }
}
