/*
 * Keeps a per-user history of hotfix installation attempts in the registry under HKEY_CURRENT_USER
 * and mirrors it in an in-memory list. The constructor builds the key path and loads every subkey
 * into the list once, so later lookups read the list, not the registry. IsInstalled,
 * IncreaseErrorCount and SetInstallStatus match entries by name, ignoring case, and write changes
 * back through SetHotfixHistoryRecord_RegKey, while SetHotfixHistoryRecord changes only the list.
 * HotfixHistory is the plain record for one hotfix: its name, error count and status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using Microsoft.Win32;

namespace General
{
    public class Hotfix
    {
        /// <summary>
        /// Snapshot loaded at construction; entries that IsInstalled adds later are kept here as
        /// well as in the registry.
        /// </summary>
        private List<HotfixHistory> _hotfixHistoryList = new List<HotfixHistory>();
        private string m_RegKeyPath;
        private String m_sReg_key_software = "SOFTWARE";
        /// <summary>
        /// Threshold for IsInstalled when CheckErrorCount is set: a hotfix with 3 or more recorded
        /// errors reports null instead of false.
        /// </summary>
        private const int MaxErrorCount = 3;

        public Hotfix()
        {
            // On a 64-bit OS the path starts with SOFTWARE\Wow6432Node instead of SOFTWARE.
            if (Environment.Is64BitOperatingSystem)
            {
                m_sReg_key_software = m_sReg_key_software + "\\Wow6432Node";
            }
            m_RegKeyPath = m_sReg_key_software + "\\PELRAVEL\\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__ + "\\" + Constants.__REG_SUBKEY_HOTFIX__;
            // Loading must come after m_RegKeyPath is set, since every registry helper builds its
            // key path from it.
            GetInstalledHotfixList();
        }

        private void GetInstalledHotfixList()
        {
            try
            {
                // CreateSubKey creates the key when it is missing, so a first run yields an empty
                // list rather than an error.
                using (RegistryKey RegKey = Registry.CurrentUser.CreateSubKey(m_RegKeyPath))
                {
                    if (RegKey != null)
                    {
                        foreach (var subKeyName in RegKey.GetSubKeyNames())
                        {
                            var hotfixHistoryRecord = GetHotfixHistoryRecord_RegKey(subKeyName);
                            if (hotfixHistoryRecord != null)
                            {
                                _hotfixHistoryList.Add(hotfixHistoryRecord);
                            }
                        }
                        RegKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // A registry error ends the scan, and entries read before it stay in the list.
                Helpers.ShowDebug(e.Message);
            }
        }

        public HotfixHistory GetHotfixHistoryRecord_RegKey(string subKeyName)
        {
            try
            {
                using (RegistryKey RegKey = Registry.CurrentUser.CreateSubKey(m_RegKeyPath + '\\' + subKeyName))
                {
                    if (RegKey != null)
                    {
                        // Missing values fall back to the subkey name and 0, so a missing
                        // InstallationStatus reads as Status.Failed. ToString lets both numeric
                        // and numeric-string data convert; a non-numeric string throws, the method
                        // returns null and the caller skips that subkey.
                        return new HotfixHistory()
                        {
                            Name = (string)RegKey.GetValue("Name", subKeyName),
                            ErrorCount = Convert.ToInt32(RegKey.GetValue("ErrorCount", 0).ToString()),
                            InstallationStatus = Convert.ToInt32(RegKey.GetValue("InstallationStatus", 0).ToString())
                        };
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                Helpers.ShowDebug(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first list entry whose name matches ignoring case, or null; an exception
        /// during the scan is swallowed and also gives null.
        /// </summary>
        public HotfixHistory GetHotfixHistoryRecord(string hotfixName)
        {
            try
            {
                foreach (var hotfixHistory in _hotfixHistoryList)
                {
                    if (hotfixHistory.Name.Equals(hotfixName, StringComparison.OrdinalIgnoreCase))
                    {
                        return hotfixHistory;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// True when the matching entry's status is Succeed. With CheckErrorCount, a failed entry
        /// gives null at ErrorCount 3 and false at 2; otherwise it gives false. An unknown name
        /// gives false and, unless AddIfNotExist is false, is added to the list and the registry
        /// with ErrorCount 0 and Status.Unknown, so IncreaseErrorCount and SetInstallStatus can
        /// find it later.
        /// </summary>
        public bool? IsInstalled(string hotfixName, bool CheckErrorCount = false, bool AddIfNotExist = true)
        {
            foreach (var hotfixHistory in _hotfixHistoryList)
            {
                if (hotfixHistory.Name.Equals(hotfixName, StringComparison.OrdinalIgnoreCase))
                {
                    if (hotfixHistory.InstallationStatus == (int)HotfixHistory.Status.Succeed)
                    {
                        return true;
                    }
                    else if (CheckErrorCount)
                    {
                        if (hotfixHistory.ErrorCount >= MaxErrorCount)
                        {
                            return null;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return false;
                }
            }
            if (AddIfNotExist)
            {
                _hotfixHistoryList.Add(new HotfixHistory()
                                       {
                                           Name = hotfixName,
                                           ErrorCount = 0,
                                           InstallationStatus = (int)HotfixHistory.Status.Unknown
                                       });
                SetHotfixHistoryRecord_RegKey(hotfixName, 0, (int)HotfixHistory.Status.Unknown);
            }
            return false;
        }

        /// <summary>
        /// Changes only the in-memory entry, not the registry; returns false when no entry matches.
        /// </summary>
        public bool SetHotfixHistoryRecord(string hotfixName, int errorCount, int installationStatus)
        {
            foreach (var hotfixHistory in _hotfixHistoryList)
            {
                if (hotfixHistory.Name.Equals(hotfixName, StringComparison.OrdinalIgnoreCase))
                {
                    hotfixHistory.ErrorCount = errorCount;
                    hotfixHistory.InstallationStatus = installationStatus;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes all three values to the hotfix's own subkey, creating it if needed, and leaves
        /// the list untouched; returns false if the key can't be opened or a write throws.
        /// </summary>
        public bool SetHotfixHistoryRecord_RegKey(string hotfixName, int errorCount, int installationStatus)
        {
            try
            {
                using (RegistryKey RegKey = Registry.CurrentUser.CreateSubKey(m_RegKeyPath + '\\' + hotfixName))
                {
                    if (RegKey != null)
                    {
                        RegKey.SetValue("Name", hotfixName);
                        RegKey.SetValue("ErrorCount", errorCount);
                        RegKey.SetValue("InstallationStatus", installationStatus);
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                Helpers.ShowDebug(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Only names already in the list are counted, so the hotfix must have been loaded or added
        /// by IsInstalled first. The result reflects the in-memory change; the registry write's
        /// result is not checked.
        /// </summary>
        public bool IncreaseErrorCount(string hotfixName)
        {
            var hotfixHistory = _hotfixHistoryList.FirstOrDefault(x => x.Name.Equals(hotfixName, StringComparison.OrdinalIgnoreCase));
            if (hotfixHistory != null)
            {
                hotfixHistory.ErrorCount = hotfixHistory.ErrorCount + 1;
                SetHotfixHistoryRecord_RegKey(hotfixHistory.Name, hotfixHistory.ErrorCount, hotfixHistory.InstallationStatus);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same lookup and persistence as IncreaseErrorCount, keeping the current error count;
        /// callers pass a Status value cast to int.
        /// </summary>
        public bool SetInstallStatus(string hotfixName, int installationStatus)
        {
            var hotfixHistory = _hotfixHistoryList.FirstOrDefault(x => x.Name.Equals(hotfixName, StringComparison.OrdinalIgnoreCase));
            if (hotfixHistory != null)
            {
                hotfixHistory.InstallationStatus = installationStatus;
                SetHotfixHistoryRecord_RegKey(hotfixHistory.Name, hotfixHistory.ErrorCount, hotfixHistory.InstallationStatus);
                return true;
            }
            return false;
        }
    }

    public class HotfixHistory
    {
        /// <summary>
        /// Codes stored in the InstallationStatus registry value; 0 is also what a missing value
        /// reads as.
        /// </summary>
        public enum Status
        {
            Failed = 0,
            Succeed = 1,
            Unknown = 2
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private int _errorCount;

        public int ErrorCount
        {
            get { return _errorCount; }
            set { _errorCount = value; }
        }

        private int _installationStatus;

        public int InstallationStatus
        {
            get { return _installationStatus; }
            set { _installationStatus = value; }
        }
    }
}
