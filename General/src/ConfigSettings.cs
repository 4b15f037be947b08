/*
 * Persists three groups of per-user settings (live update, hotfix and notice) as string values
 * under a registry path in HKEY_CURRENT_USER, and keeps a copy of each group in a string array.
 * The constructor makes sure the parent key and the three group keys exist, then LoadAppSettings
 * reads each group into its array, which starts out holding defaults, and writes the group back
 * when any value is missing or empty. SetConfigSetting changes one array entry and at once
 * rewrites that whole group. The getters parse the cached strings and fall back to fixed values
 * when parsing fails. The class also builds shared data folder paths and can create those folders
 * with permissions for the built-in Users group.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace General
{
    /// <summary>
    /// The arrays are filled during construction, so SetConfigSetting and every getter assume the
    /// constructor has finished; no lock guards the arrays or the registry writes.
    /// </summary>
    public class ConfigSettings
    {
        /// <summary>
        /// Live update group: index 0 is the last-update string that GetLastUpdateDatetime reads as
        /// yyyyMMdd, and index 1 is the check period that GetLiveUpdateCheckingPeriod parses; both
        /// are stored in the registry.
        /// </summary>
        private string[] m_sLiveUpdateSettings;
        /// <summary>
        /// Hotfix group: it is created with two entries, but only index 0 is read from or written
        /// to the registry, so index 1 keeps the default check period that GetHotfixCheckingPeriod
        /// parses.
        /// </summary>
        private string[] m_sHotfixSettings;
        /// <summary>
        /// Notice group with three entries: index 0 and index 2 are last-update strings, and index
        /// 1 is the check period that GetNoticeCheckingPeriod parses.
        /// </summary>
        private string[] m_sNoticeSettings;
        /// <summary>
        /// Root of every registry path this class builds; the constructor appends the Wow6432Node
        /// segment once on 64-bit Windows, and every later read and write depends on that final
        /// value.
        /// </summary>
        private string m_sReg_key_software = "SOFTWARE";

        #region Constructors & Destructors

        /// <summary>
        /// Creates the parent key and the three group keys up front, so the later CreateSubKey
        /// calls in WriteRegistry and ReadRegistryToVariables open keys that already exist; a
        /// failure here is only passed to Helpers.ShowDebug, and loading still runs.
        /// </summary>
        public ConfigSettings()
        {
            // Is64BitOperatingSystem is true on a 64-bit OS even when this process is 32-bit, so
            // the path then names the 32-bit registry view node explicitly.
            if (Environment.Is64BitOperatingSystem)
            {
                m_sReg_key_software += "\\Wow6432Node";
            }

            try
            {
                // CreateSubKey opens the key when it already exists, so constructing the class
                // again leaves the stored values untouched.
                using (var regSubKey = Registry.CurrentUser.CreateSubKey(m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__))
                {
                    regSubKey.Close();
                }
                using (var regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_LIVE_UPDATE__))
                {
                    regSubKey.Close();
                }
                using (var regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_HOTFIX__))
                {
                    regSubKey.Close();
                }
                using (var regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_NOTICE__))
                {
                    regSubKey.Close();
                }
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
            }

            // Must run after the path is final; it fills all three arrays, which SetConfigSetting
            // and the getters index without null checks.
            LoadAppSettings();
        }

        ~ConfigSettings()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens subkeyname below the HKCU path parentkeyname, creating it first when it is
        /// missing. Returns null when the parent does not exist or when any registry call throws.
        /// The parent is disposed on return, but the returned child is a separate handle that the
        /// caller must dispose. It is opened without write access, so SetValue on it throws.
        /// </summary>
        private RegistryKey OpenSubKey(string parentkeyname, string subkeyname)
        {
            try
            {
                using (RegistryKey keyName = Registry.CurrentUser.OpenSubKey(parentkeyname, true))
                {
                    if ((keyName != null))
                    {
                        // GetSubKeyNames lists direct children only, so subkeyname must be a
                        // single path segment for this check to match.
                        if (!keyName.GetSubKeyNames().Contains(subkeyname))
                        {
                            keyName.CreateSubKey(subkeyname).Dispose();
                            // The key returned by CreateSubKey is disposed right away, so the new
                            // subkey is opened again here to give the caller a handle.
                            return keyName.OpenSubKey(subkeyname);
                        }
                        return keyName.OpenSubKey(subkeyname);
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Stores value in the array slot that cskey selects within group cstype, then rewrites the
        /// whole group to the registry. Combinations without a case, such as Hotfix with
        /// CheckPeriod or LiveUpdate with LastUpdateFaq, change nothing. Example: (Notice,
        /// LastUpdateFaq, v) puts v in m_sNoticeSettings[2], and WriteRegistry then saves all three
        /// notice values. Nothing checks that dates are yyyyMMdd or that periods are numeric; a bad
        /// string only shows up when a getter falls back.
        /// </summary>
        public void SetConfigSetting(CfgType cstype, CfgKey cskey, string value, bool SaveNow = false)
        {
            switch (cstype)
            {
                case CfgType.LiveUpdate:
                    switch (cskey)
                    {
                        case CfgKey.LastNotifyTime:
                            m_sLiveUpdateSettings[0] = value;
                            WriteRegistry(CfgType.LiveUpdate);
                            break;
                        case CfgKey.CheckPeriod:
                            m_sLiveUpdateSettings[1] = value;
                            WriteRegistry(CfgType.LiveUpdate);
                            break;
                    }
                    break;
                case CfgType.Hotfix:
                    switch (cskey)
                    {
                        case CfgKey.LastNotifyTime:
                            m_sHotfixSettings[0] = value;
                            WriteRegistry(CfgType.Hotfix);
                            break;
                    }
                    break;
                case CfgType.Notice:
                    switch (cskey)
                    {
                        case CfgKey.LastNotifyTime:
                            m_sNoticeSettings[0] = value;
                            WriteRegistry(CfgType.Notice);
                            break;
                        case CfgKey.CheckPeriod:
                            m_sNoticeSettings[1] = value;
                            WriteRegistry(CfgType.Notice);
                            break;
                        case CfgKey.LastUpdateFaq:
                            m_sNoticeSettings[2] = value;
                            WriteRegistry(CfgType.Notice);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// For each group, reads the stored values into its array; when any value is missing or
        /// empty, the group is written back, storing defaults for the missing values next to the
        /// values that were read. Example: if only the live update period is stored, the array
        /// becomes [default last update, stored period], both values are written, and the next load
        /// of that group returns true.
        /// </summary>
        internal void LoadAppSettings()
        {
            if (!ReadRegistryToVariables(CfgType.LiveUpdate))
            {
                WriteRegistry(CfgType.LiveUpdate);
            }
            if (!ReadRegistryToVariables(CfgType.Hotfix))
            {
                WriteRegistry(CfgType.Hotfix);
            }
            if (!ReadRegistryToVariables(CfgType.Notice))
            {
                WriteRegistry(CfgType.Notice);
            }
        }

        #endregion

        /// <summary>
        /// Numeric period values; the period getters return Never (65535) when the stored string
        /// cannot be converted.
        /// </summary>
        public enum CheckingPeriod
        {
            Weekly = 7,
            Monthly = 30,
            Quarterly = 90,
            Never = 65535
        }

        /// <summary>
        /// Selects which array and which registry subkey SetConfigSetting, WriteRegistry and
        /// ReadRegistryToVariables work on.
        /// </summary>
        public enum CfgType
        {
            LiveUpdate,
            Hotfix,
            Notice
        }

        /// <summary>
        /// Selects the slot within a group: LastNotifyTime is index 0, CheckPeriod index 1 and
        /// LastUpdateFaq index 2; only the Notice group uses all three.
        /// </summary>
        public enum CfgKey
        {
            LastNotifyTime,
            CheckPeriod,
            LastUpdateFaq
        }

        /// <summary>
        /// Creates the company folder, and the application folder inside it, when each is missing,
        /// and adds Modify rights for the built-in Users group. Permissions are only added to a
        /// folder this call creates, so an existing folder keeps its ACL. Any exception stops the
        /// remaining steps and is passed to Helpers.ShowDebug.
        /// </summary>
        private void CreateFolders(bool allUsers)
        {
            try
            {
                DirectoryInfo dirInfo;
                DirectorySecurity dirSecurity;
                AccessRule accRule;
                bool modified;

                // Identifies the built-in Users group by its well-known SID rather than by account
                // name.
                var account = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                if (!Directory.Exists(CompanyFolderPath))
                {
                    dirInfo = Directory.CreateDirectory(CompanyFolderPath);

                    dirSecurity = dirInfo.GetAccessControl();
                    // This rule has no inheritance flags, so it covers the company folder itself
                    // but not the files or folders created inside it.
                    accRule = new FileSystemAccessRule(account,
                                                       FileSystemRights.Modify,
                                                       AccessControlType.Allow);

                    // modified reports whether the ACL changed and is not checked; the new rule
                    // takes effect only once SetAccessControl writes the ACL back.
                    dirSecurity.ModifyAccessRule(AccessControlModification.Add, accRule, out modified);

                    dirInfo.SetAccessControl(dirSecurity);
                }
                if (!Directory.Exists(ApplicationFolderPath))
                {
                    dirInfo = Directory.CreateDirectory(ApplicationFolderPath);

                    // Without allUsers, the application folder keeps only the permissions it gets
                    // by default when it is created.
                    if (allUsers)
                    {
                        dirSecurity = dirInfo.GetAccessControl();
                        // InheritOnly together with container and object inheritance grants Modify
                        // on every file and subfolder created later below the application folder,
                        // but not on the folder object itself.
                        accRule = new FileSystemAccessRule(account,
                                                           FileSystemRights.Modify,
                                                           InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                           PropagationFlags.InheritOnly,
                                                           AccessControlType.Allow);

                        //and now we add the access rule:
                        dirSecurity.ModifyAccessRule(AccessControlModification.Add, accRule, out modified);

                        //and tell the directory to use this new set of permissions
                        dirInfo.SetAccessControl(dirSecurity);
                    }
                }
            }
            catch (Exception e)
            {
                Helpers.ShowDebug(e.Message);
            }
        }

        /// <summary>
        /// Writes the cached array of one group to its subkey as string values, opening or creating
        /// the subkey with write access. A null array is first set to defaults, which lets
        /// LoadAppSettings write a group even if reading it threw before the array was made. The
        /// notice group writes three values, live update two and hotfix one.
        /// </summary>
        private void WriteRegistry(CfgType cstype)
        {
            try
            {
                switch (cstype)
                {
                    case CfgType.LiveUpdate:
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_LIVE_UPDATE__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sLiveUpdateSettings == null)
                                {
                                    // Defaults apply only while the array is null; an array that
                                    // is already loaded is written as it stands.
                                    m_sLiveUpdateSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_UPDATE_PERIOD__ };
                                }
                                regSubKey.SetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_LAST_UPDATE__, m_sLiveUpdateSettings[0]);
                                regSubKey.SetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_PERIOD__, m_sLiveUpdateSettings[1]);

                                regSubKey.Close();
                            }
                        }
                        break;
                    case CfgType.Hotfix:
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_HOTFIX__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sHotfixSettings == null)
                                {
                                    m_sHotfixSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_UPDATE_PERIOD__ };
                                }
                                // Only index 0 is saved for the hotfix group; index 1 exists only
                                // in memory.
                                regSubKey.SetValue(Constants.__REG_KEYNAME_HOTFIX_LAST_UPDATE__, m_sHotfixSettings[0]);

                                regSubKey.Close();
                            }
                        }
                        break;
                    case CfgType.Notice:
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_NOTICE__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sNoticeSettings == null)
                                {
                                    // Index 1 of the notice group uses its own default period
                                    // constant, unlike the other two groups.
                                    m_sNoticeSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_NEWS_PERIOD__, Constants.__DEFAULT_LAST_UPDATE__ };

                                }
                                regSubKey.SetValue(Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__, m_sNoticeSettings[0]);
                                regSubKey.SetValue(Constants.__REG_KEYNAME_NOTICE_PERIOD__, m_sNoticeSettings[1]);
                                regSubKey.SetValue(Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__, m_sNoticeSettings[2]);

                                regSubKey.Close();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
            }
        }

        /// <summary>
        /// Loads one group from its subkey into the array, first filling the array with defaults if
        /// it is null. Each value is checked on its own: a missing or empty value leaves its slot
        /// unchanged and makes the result false, while the other values are still read. Returns
        /// true only when every value of the group is present and non-empty, and returns false on
        /// an exception or an unhandled cstype.
        /// </summary>
        private bool ReadRegistryToVariables(CfgType cstype)
        {
            var retvalue = true;
            try
            {
                switch (cstype)
                {
                    case CfgType.LiveUpdate:
                        // CreateSubKey is used here rather than a read-only open, so reading also
                        // creates the key when it is absent and needs write access to it.
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_LIVE_UPDATE__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sLiveUpdateSettings == null)
                                {
                                    m_sLiveUpdateSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_UPDATE_PERIOD__ };
                                }

                                // Values are read through ToString, so a value stored as a number
                                // comes back as its decimal text; for example, a DWORD of 30
                                // becomes "30".
                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_LAST_UPDATE__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_LAST_UPDATE__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    // A stored value overwrites the default placed in the array
                                    // above, so afterwards each slot holds either its stored value
                                    // or its default.
                                    m_sLiveUpdateSettings[0] = regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_LAST_UPDATE__).ToString();
                                }

                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_PERIOD__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_PERIOD__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    m_sLiveUpdateSettings[1] = regSubKey.GetValue(Constants.__REG_KEYNAME_LIVE_UPDATE_PERIOD__).ToString();
                                }

                                regSubKey.Close();
                                // Returning here skips the final return false, which is reached
                                // only when the key could not be opened or something threw.
                                return retvalue;
                            }
                        }
                        break;
                    case CfgType.Hotfix:
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_HOTFIX__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sHotfixSettings == null)
                                {
                                    m_sHotfixSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_UPDATE_PERIOD__ };
                                }

                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_HOTFIX_LAST_UPDATE__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_HOTFIX_LAST_UPDATE__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    m_sHotfixSettings[0] = regSubKey.GetValue(Constants.__REG_KEYNAME_HOTFIX_LAST_UPDATE__).ToString();
                                }

                                regSubKey.Close();
                                return retvalue;
                            }
                        }
                        break;
                    case CfgType.Notice:
                        using (RegistryKey regSubKey = Registry.CurrentUser.CreateSubKey((m_sReg_key_software + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__) + @"\" + Constants.__REG_SUBKEY_NOTICE__))
                        {
                            if ((regSubKey != null))
                            {
                                if (m_sNoticeSettings == null)
                                {
                                    m_sNoticeSettings = new[] { Constants.__DEFAULT_LAST_UPDATE__, Constants.__DEFAULT_CHECK_NEWS_PERIOD__, Constants.__DEFAULT_LAST_UPDATE__ };
                                }
                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    m_sNoticeSettings[0] = regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_NEWS_LAST_UPDATE__).ToString();
                                }

                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_PERIOD__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_PERIOD__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    m_sNoticeSettings[1] = regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_PERIOD__).ToString();
                                }

                                if (regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__) == null ||
                                    string.IsNullOrEmpty(regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__).ToString()))
                                {
                                    retvalue = false;
                                }
                                else
                                {
                                    m_sNoticeSettings[2] = regSubKey.GetValue(Constants.__REG_KEYNAME_NOTICE_FAQ_LAST_UPDATE__).ToString();
                                }

                                regSubKey.Close();
                                return retvalue;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Built only from constants, so the path is the same for every user and does not depend on
        /// the folders existing.
        /// </summary>
        public string ApplicationFolderPath
        {
            get
            {
                return Path.Combine(CompanyFolderPath, Constants.__FOLDER_NAME_APPLICATION__);
            }
        }

        public string CompanyFolderPath
        {
            get
            {
                return Path.Combine(Constants.__FOLDER_PATH_CommonApplicationData__, Constants.__FOLDER_NAME_COMPANY__);
            }
        }

        /// <summary>
        /// Parses live update slot 0 as exactly eight digits in yyyyMMdd order, using the current
        /// culture. Any failure, including a malformed string or a null array, is reported, and the
        /// fixed fallback literal is parsed the same way instead. The result has an unspecified
        /// Kind and a time of midnight.
        /// </summary>
        public DateTime GetLastUpdateDatetime()
        {
            var returnDatetime = new DateTime();

            try
            {
                returnDatetime = DateTime.ParseExact(m_sLiveUpdateSettings[0], "yyyyMMdd", null);
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                returnDatetime = DateTime.ParseExact("20110101", "yyyyMMdd", null);
            }

            return returnDatetime;
        }

        /// <summary>
        /// Converts live update slot 1 to an int. Convert.ToInt32 returns 0 for a null string, and
        /// non-numeric or out-of-range text gives Never (65535). Example: "30" yields 30, while
        /// "30d" yields 65535.
        /// </summary>
        public int GetLiveUpdateCheckingPeriod()
        {
            try
            {
                return Convert.ToInt32(m_sLiveUpdateSettings[1]);
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                return (int)CheckingPeriod.Never;
            }
        }

        /// <summary>
        /// Same conversion as GetLiveUpdateCheckingPeriod, applied to notice slot 1.
        /// </summary>
        public int GetNoticeCheckingPeriod()
        {
            try
            {
                return Convert.ToInt32(m_sNoticeSettings[1]);
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                return (int)CheckingPeriod.Never;
            }
        }

        /// <summary>
        /// Reads hotfix slot 1, which is never loaded from or saved to the registry and cannot be
        /// set through SetConfigSetting. It therefore yields the default update period constant as
        /// an int, or Never if that constant is not numeric.
        /// </summary>
        public int GetHotfixCheckingPeriod()
        {
            try
            {
                return Convert.ToInt32(m_sHotfixSettings[1]);
            }
            catch (Exception ex)
            {
                Helpers.ShowDebug(ex.Message);
                return (int)CheckingPeriod.Never;
            }
        }
    }
}
