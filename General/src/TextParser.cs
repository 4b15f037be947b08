using System;

namespace General
{
    /// <summary>
    /// Walks a string one character at a time; the base of HtmlParser.
    /// </summary>
    public class TextParser
    {
        public const char NullChar = '\0';

        private string _text;
        private int _pos;

        public TextParser()
        {
            Reset(null);
        }

        public TextParser(string text)
        {
            Reset(text);
        }

        private void Reset(string text)
        {
            _text = text ?? string.Empty;
            _pos = 0;
        }

        public int Position
        {
            get { return _pos; }
        }

        public bool EndOfText
        {
            get { return _pos >= _text.Length; }
        }

        public char Peek()
        {
            return Peek(0);
        }

        // NullChar past the end of the text.
        public char Peek(int ahead)
        {
            int pos = _pos + ahead;
            return pos < _text.Length ? _text[pos] : NullChar;
        }

        public void MoveAhead()
        {
            MoveAhead(1);
        }

        // Never moves past the end of the text.
        public void MoveAhead(int count)
        {
            _pos = Math.Min(_pos + count, _text.Length);
        }

        public void MoveTo(char c)
        {
            _pos = _text.IndexOf(c, _pos);
            if (_pos < 0)
                _pos = _text.Length;
        }

        // Moves to the next of any of the given characters.
        public void MoveTo(char[] chars)
        {
            _pos = _text.IndexOfAny(chars, _pos);
            if (_pos < 0)
                _pos = _text.Length;
        }

        // Moves to the end of the text when the string is not found.
        public void MoveTo(string s, bool ignoreCase)
        {
            _pos = _text.IndexOf(s, _pos, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            if (_pos < 0)
                _pos = _text.Length;
        }

        public void MovePastWhitespace()
        {
            while (Char.IsWhiteSpace(Peek()))
                MoveAhead();
        }

        // The text from start up to end.
        public string Substring(int start, int end)
        {
            return _text.Substring(start, end - start);
        }
    }
}
