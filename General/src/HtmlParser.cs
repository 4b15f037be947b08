/*
 * Scans HTML text forward one tag at a time, using the position and movement helpers of
 * TextParser. ParseNext jumps to each '<', skips comments and closing tags, and passes opening
 * tags to ParseTag. ParseTag reads the name and attributes but builds an HtmlTag only when the
 * name matches the request, ignoring case, or the request is '*'; tags that don't match are still
 * read in full so the position moves past them. Script bodies are skipped by MovePastScript. Each
 * call resumes where the last one stopped, so repeated calls return matches in document order.
 */
using System.Collections.Generic;
using System;

namespace General
{
    public class HtmlTag
    {
        public string Name { get; set; }

        public Dictionary<string, string> Attributes { get; set; }

        public bool TrailingSlash { get; set; }

        public bool HasAttribute(string name)
        {
            return Attributes.ContainsKey(name);
        }

        // html contained between <tag> and </tag> 
        public string InnerText { get; set; }
    }

    public class HtmlParser : TextParser
    {
        public HtmlParser()
        {
        }

        public HtmlParser(string html)
            : base(html)
        {
        }

        // accepts name of '*' to move to next tag regardless.
        public bool ParseNext(string name, out HtmlTag tag)
        {
            // The result is false with tag null for a null or empty name or when no matching tag
            // remains; on success the position is left just past the tag's '>'.
            tag = null;

            if (string.IsNullOrEmpty(name))
                return false;

            MoveTo('<');

            while (!EndOfText)
            {
                // Steps over the '<' so Peek sees the first character of the tag.
                MoveAhead();

                char currentChar = Peek();

                // A comment is skipped through its '-->', so tags inside it are ignored.
                if (currentChar == '!' && Peek(1) == '-' && Peek(2) == '-')
                {
                    MoveTo("-->", false);
                    MoveAhead("-->".Length);
                }
                else if (currentChar == '/')
                {
                    // closing tag exit
                    MoveTo('>');
                    MoveAhead();
                }
                else
                {
                    bool inScript;
                    bool parsedOK = ParseTag(name, ref tag, out inScript);

                    // Script content is skipped even when the tag didn't match, so a '<' inside
                    // script code is not read as a tag.
                    if (inScript)
                        MovePastScript();

                    if (parsedOK)
                        return true;
                }

                MoveTo('<');
            }

            return false;
        }

        /// <summary>
        /// For &lt;!DOCTYPE html&gt; the special branch reads each token as a value, so the tag
        /// gets the key "html" with an empty value.
        /// </summary>
        protected bool ParseTag(string reqName, ref HtmlTag tag, out bool inScript)
        {
            inScript = false;
            bool special = false;
            bool added = false;

            string name = ParseTagName();
            if (string.Compare(name, "!DOCTYPE", true) == 0)
                special = true;
            else if (string.Compare(name, "script", true) == 0)
                inScript = true;

            if (reqName == "*" || string.Compare(name, reqName, true) == 0)
            {
                added = true;
                tag = new HtmlTag();
                tag.Name = name;
                tag.Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            MovePastWhitespace();

            while (Peek() != '>' && Peek() != NullChar)
            {
                if (Peek() == '/')
                {
                    if (added)
                        tag.TrailingSlash = true;

                    // A '/' sets TrailingSlash and clears inScript, so a self-closed <script
                    // src=a.js /> has no body to skip.
                    MoveAhead();
                    MovePastWhitespace();
                    inScript = false;
                }
                else
                {
                    name = special ? ParseAttributeValue() : ParseAttributeName();

                    MovePastWhitespace();

                    string value = string.Empty;
                    if (Peek() == '=')
                    {
                        MoveAhead();

                        MovePastWhitespace();
                        value = ParseAttributeValue();
                        MovePastWhitespace();
                    }

                    if (added)
                    {
                        // The dictionary ignores case and the last occurrence wins, so class=a
                        // CLASS=b leaves one entry with value "b".
                        if (tag.Attributes.ContainsKey(name))
                            tag.Attributes.Remove(name);

                        tag.Attributes.Add(name, value);
                    }
                }
            }

            MoveAhead();

            return added;
        }

        /// <summary>
        /// Stops at whitespace, '&gt;' or '/', so &lt;br/&gt; yields "br" and leaves the '/' for
        /// ParseTag's trailing-slash branch.
        /// </summary>
        protected string ParseTagName()
        {
            int pos = Position;
            while (!EndOfText)
            {
                if (Char.IsWhiteSpace(Peek()) || Peek() == '>' || Peek() == '/')
                    break;

                MoveAhead();
            }

            return Substring(pos, Position);
        }

        /// <summary>
        /// Also stops at '=', so a value can follow; a bare attribute such as disabled ends at
        /// whitespace or '&gt;' and gets an empty value.
        /// </summary>
        protected string ParseAttributeName()
        {
            int pos = Position;

            while (!EndOfText)
            {
                if (Char.IsWhiteSpace(Peek()) || Peek() == '>' || Peek() == '=')
                    break;

                MoveAhead();
            }

            return Substring(pos, Position);
        }

        /// <summary>
        /// Quoted values end at the matching quote or a line break, and the closing quote is
        /// consumed only if present. Unquoted values end at whitespace or '&gt;', so class=main&gt;
        /// yields "main"; in that loop, quote holds the current character.
        /// </summary>
        protected string ParseAttributeValue()
        {
            int begin, end;
            char quote = Peek();

            if (quote == '"' || quote == '\'')
            {
                MoveAhead();

                begin = Position;
                MoveTo(new char[] { quote, '\r', '\n' });
                end = Position;

                if (Peek() == quote)
                    MoveAhead();
            }
            else
            {
                begin = Position;

                while (!EndOfText)
                {
                    if (char.IsWhiteSpace(quote) || quote == '>')
                        break;

                    MoveAhead();

                    quote = Peek();
                }

                end = Position;
            }

            return Substring(begin, end);
        }

        /// <summary>
        /// Accepts '&lt;/script' only when '&gt;' or whitespace follows, so text like
        /// '&lt;/scripts' is passed over and the search goes on; the position ends after the
        /// closing '&gt;'.
        /// </summary>
        protected void MovePastScript()
        { 
            while (!EndOfText)
            {
                MoveTo("</script", true);

                MoveAhead("</script".Length);

                // move pass a valid closing script tag
                if (Peek()=='>' || Char.IsWhiteSpace(Peek()))
                {
                    MoveTo('>');
                    MoveAhead();

                    return;
                }
            }
        }
    }
}
