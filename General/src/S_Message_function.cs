using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace General
{
    /// <summary>
    /// The live-update service's messages: the common list and the model's list.
    /// </summary>
    public static class S_Message_function
    {
        /// <summary>
        /// The number of messages newer than the newest one recorded for each list under the
        /// Notice key; the newest is recorded in its turn.
        /// </summary>
        public static int DownloadNewMessage(string marketingName)
        {
            string regKey = @"HKEY_CURRENT_USER\SOFTWARE" + (Environment.Is64BitOperatingSystem ? @"\Wow6432Node" : "")
                            + @"\PELRAVEL\" + Constants.__WINDOW_TITLE_OF_HELP_DESK__ + @"\" + Constants.__REG_SUBKEY_NOTICE__;

            return CountNewMessages("common", regKey, Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_COMMON__)
                   + CountNewMessages(marketingName, regKey, Constants.__REG_KEYNAME_NOTICE_S_MESSAGE_PRODUCT__);
        }

        private static int CountNewMessages(string productName, string regKey, string valueName)
        {
            try
            {
                // The lang field is the region part, lowercased, as the Notification sends it.
                string lang = CultureInfo.CurrentUICulture.Name.ToLower();
                if (lang.Length > 2)
                    lang = lang.Substring(3, 2);

                string result = Connect.QueryServer(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("dType", "get_message_list"),
                    new KeyValuePair<string, string>("productName", productName),
                    new KeyValuePair<string, string>("page", "none"),
                    new KeyValuePair<string, string>("code", Connect.GenerateEncryptCode()),
                    new KeyValuePair<string, string>("lang", lang)
                });
                if (string.IsNullOrEmpty(result) || result.Contains("Empty result."))
                    return 0;

                int lastId = Convert.ToInt32(Registry.GetValue(regKey, valueName, 0) ?? 0);
                List<int> newIds = JArray.Parse(result).Select(m => m.Value<int>("UniqueId")).Where(id => id > lastId).ToList();
                if (newIds.Count > 0)
                    Registry.SetValue(regKey, valueName, newIds.Max().ToString(), RegistryValueKind.String);
                return newIds.Count;
            }
            catch (Exception ex)
            {
                Helpers.Log("[ERROR]: Failed to get messages. " + ex.Message);
                return 0;
            }
        }
    }
}
