/*
 * Tests HtmlParser.ParseNext. It returns each next tag of the requested name with its attributes,
 * then false and a null tag once none remain.
 */
using General;
using Xunit;

namespace General.Tests
{
    public class HtmlParserTests
    {
        [Fact]
        public void ParseNext_ReadsQuotedAndBareValues_AndSkipsCommentsAndScripts()
        {
            // The <a> tags inside the comment and inside the script text must not be returned, so
            // the first match is first.html. The <p> is skipped because it is not an a tag.
            var parser = new HtmlParser(
                "<!-- <a href=\"comment\"> --><script>if (a <b) { x = '<a href=script>'; }</script>" +
                "<p class='x'>text</p><a href=\"first.html\" title='Two words'>A</a><a href=bare.html target=_blank /><br/>");

            HtmlTag tag;
            Assert.True(parser.ParseNext("a", out tag));
            Assert.Equal("first.html", tag.Attributes["href"]);
            // Attribute names are looked up ignoring case, so TITLE finds title.
            Assert.Equal("Two words", tag.Attributes["TITLE"]);

            Assert.True(parser.ParseNext("a", out tag));
            Assert.Equal("bare.html", tag.Attributes["href"]);
            Assert.Equal("_blank", tag.Attributes["target"]);
            Assert.True(tag.TrailingSlash);

            Assert.True(parser.ParseNext("br", out tag));
            Assert.True(tag.TrailingSlash);

            Assert.False(parser.ParseNext("a", out tag));
            Assert.Null(tag);
        }

        [Fact]
        public void ParseNext_UnclosedQuoteStopsAtLineEnd()
        {
            // The src quote is never closed, so its value ends at the newline and alt is still
            // read as its own attribute. "*" matches any tag name.
            var parser = new HtmlParser("<img src=\"a.png\n alt=x>");

            HtmlTag tag;
            Assert.True(parser.ParseNext("*", out tag));
            Assert.Equal("img", tag.Name);
            Assert.Equal("a.png", tag.Attributes["src"]);
            Assert.Equal("x", tag.Attributes["alt"]);
        }
    }
}
