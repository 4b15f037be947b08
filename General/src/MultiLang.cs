/*
 * Picks a resource set name from the language part of the current UI culture, the text before the
 * first hyphen.
 */
using System;
using System.Globalization;
using System.Resources;

namespace General

{
    public static class MultiLang
    {
        public static string GetCurrentUILanguageResourceName()
        {
            // For "fr-CA" Culture[0] is "fr", giving "Resource_fr"; an unlisted language such as
            // "sv" keeps the English default.
            string[] Culture = CultureInfo.CurrentUICulture.Name.Split(new char[] { '-' });
            string rtnResourceName = "Resource_en-US";
            switch (Culture[0])
            {
                case "en":
                    break;
                case "de":
                case "es":
                case "fr":
                case "it":
                case "ja":
                case "ko":
                case "nl":
                case "pl":
                case "pt":
                case "ru":
                    rtnResourceName = "Resource_" + Culture[0];
                    break;
                // Script and region tags both count as traditional, so "zh-Hant-TW" and "zh-HK"
                // give zh-TW, while "zh-Hans" and "zh-SG" give zh-CN.
                case "zh":
                    // A bare "zh" culture name has no Culture[1] and keeps zh-CN.
                    if ((Culture.Length > 1) && ((Culture[1] == "TW")
                        || (Culture[1] == "Hant")
                         || (Culture[1] == "HK")
                         || (Culture[1] == "MO")
                         || (Culture[1] == "CHT")
                        ))
                        rtnResourceName = "Resource_zh-TW";
                    else
                        rtnResourceName = "Resource_zh-CN";
                    break;
            }
            return rtnResourceName;
        }
    }
}
