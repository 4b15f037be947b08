/*
 * Checks which resource dictionary name each UI culture maps to. en-US, zh-TW and zh-CN map by
 * exact name, Traditional Chinese variants go to zh-TW and neutral zh goes to zh-CN. German maps
 * to de, and unlisted cultures such as sv-SE fall back to en-US.
 */
using System.Globalization;
using General;
using Xunit;

namespace General.Tests
{
    public class MultiLangTests
    {
        [Theory]
        [InlineData("en-US", "Resource_en-US")]
        [InlineData("de-DE", "Resource_de")]
        [InlineData("zh-TW", "Resource_zh-TW")]
        [InlineData("zh-Hant-HK", "Resource_zh-TW")]
        [InlineData("zh-CN", "Resource_zh-CN")]
        [InlineData("zh", "Resource_zh-CN")]
        [InlineData("sv-SE", "Resource_en-US")]
        public void CultureMapsToDictionaryName(string culture, string expected)
        {
            // The test thread's culture is changed, so it is restored in finally to leave later
            // tests unaffected.
            CultureInfo saved = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo(culture);
                Assert.Equal(expected, MultiLang.GetCurrentUILanguageResourceName());
            }
            finally
            {
                CultureInfo.CurrentUICulture = saved;
            }
        }
    }
}
