using ExtensionMethods;
using Xunit;

namespace General.Tests
{
    public class ExtensionMethodsTests
    {
        [Fact]
        public void IgnoreCaseContains_NeedsEveryWord()
        {
            // Driver & App Center drops its own entry by the words of its name.
            string[] words = "PELRAVEL  LIVE UPDATE".SplitRemoveEmptyEntries(' ');
            Assert.Equal(3, words.Length);
            Assert.True("Pelravel Live Update 6".IgnoreCaseContains(words));
            Assert.False("Pelravel Update".IgnoreCaseContains(words));
            Assert.Equal(3, "Creator  Z16 Studio".WordCount());
        }
    }
}
