// Stand-in for Xbim.Essentials' STEP physical file reader (ISO 10303-21, the form of IFC files):
// reads the HEADER section (FILE_DESCRIPTION, FILE_NAME, FILE_SCHEMA) and the DATA section's
// entity records #n=NAME(attributes); into their raw values: strings, numbers, enumerations
// (.X.), references (#n), lists, typed values (IFCLABEL('x')), unset ($) and derived (*) values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Xbim.Common.Step21
{
    internal sealed class StepRef
    {
        public StepRef(int label) { Label = label; }
        public int Label { get; }
    }

    internal sealed class StepEnum
    {
        public StepEnum(string value) { Value = value; }
        public string Value { get; }
    }

    internal sealed class StepTyped
    {
        public StepTyped(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    internal sealed class StepDerived
    {
        public static readonly StepDerived Instance = new StepDerived();
    }

    internal sealed class StepRecord
    {
        public int Label;
        public string Name;
        public List<object> Attributes;
    }

    internal sealed class StepReader
    {
        private readonly string _text;
        private int _pos;

        private StepReader(string text)
        {
            _text = text;
        }

        public List<StepRecord> Header { get; } = new List<StepRecord>();
        public List<StepRecord> Data { get; } = new List<StepRecord>();

        public static StepReader Read(Stream stream)
        {
            string text;
            using (var sr = new StreamReader(stream, Encoding.UTF8, true, 65536, leaveOpen: true))
                text = sr.ReadToEnd();
            var reader = new StepReader(text);
            reader.ReadFile();
            return reader;
        }

        private void ReadFile()
        {
            SkipSpace();
            if (!TryKeyword("ISO-10303-21"))
                throw new FormatException("Not a STEP file: ISO-10303-21 is missing.");
            Expect(';');
            List<StepRecord> section = null;
            while (true)
            {
                SkipSpace();
                if (_pos >= _text.Length)
                    throw new FormatException("Unexpected end of the STEP file.");
                if (TryKeyword("END-ISO-10303-21"))
                    break;
                if (TryKeyword("HEADER")) { Expect(';'); section = Header; continue; }
                if (TryKeyword("DATA"))
                {
                    SkipSpace();
                    if (Peek() == '(') ReadValue();
                    Expect(';');
                    section = Data;
                    continue;
                }
                if (TryKeyword("ENDSEC")) { Expect(';'); section = null; continue; }
                if (section == null)
                    throw new FormatException($"Unexpected text at {_pos}.");
                section.Add(ReadRecord());
            }
        }

        private StepRecord ReadRecord()
        {
            var record = new StepRecord();
            SkipSpace();
            if (Peek() == '#')
            {
                _pos++;
                record.Label = int.Parse(ReadWhile(char.IsDigit), CultureInfo.InvariantCulture);
                Expect('=');
            }
            SkipSpace();
            if (Peek() == '(')
            {
                // A complex instance, (NAME1(...) NAME2(...)): kept as an entity of no declared type.
                SkipBalanced();
                record.Name = string.Empty;
                record.Attributes = new List<object>();
                Expect(';');
                return record;
            }

            record.Name = ReadName();
            var value = ReadValue();
            record.Attributes = value as List<object> ?? new List<object>();
            Expect(';');
            return record;
        }

        private object ReadValue()
        {
            SkipSpace();
            var c = Peek();
            switch (c)
            {
                case '$': _pos++; return null;
                case '*': _pos++; return StepDerived.Instance;
                case '#': _pos++; return new StepRef(int.Parse(ReadWhile(char.IsDigit), CultureInfo.InvariantCulture));
                case '\'': return ReadString();
                case '.':
                    _pos++;
                    var e = ReadWhile(ch => ch != '.');
                    _pos++;
                    return new StepEnum(e);
                case '"':
                    _pos++;
                    var hex = ReadWhile(ch => ch != '"');
                    _pos++;
                    return hex;
                case '(':
                    _pos++;
                    var list = new List<object>();
                    SkipSpace();
                    if (Peek() == ')') { _pos++; return list; }
                    while (true)
                    {
                        list.Add(ReadValue());
                        SkipSpace();
                        var sep = _text[_pos++];
                        if (sep == ')') return list;
                        if (sep != ',') throw new FormatException($"',' or ')' expected at {_pos - 1}.");
                    }
            }
            if (char.IsLetter(c))
            {
                var name = ReadName();
                SkipSpace();
                Expect('(');
                var inner = ReadValue();
                Expect(')');
                return new StepTyped(name, inner);
            }
            var number = ReadWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-' || ch == '+' || ch == 'E' || ch == 'e');
            if (number.Length == 0)
                throw new FormatException($"Unexpected character '{c}' at {_pos}.");
            if (number.IndexOfAny(new[] { '.', 'E', 'e' }) >= 0)
                return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
            return long.Parse(number, CultureInfo.InvariantCulture);
        }

        /// <summary>A quoted string: '' is a quote; \X2\hhhh...\X0\, \X\hh and \S\c are decoded.</summary>
        private string ReadString()
        {
            _pos++;
            var sb = new StringBuilder();
            while (true)
            {
                var ch = _text[_pos++];
                if (ch == '\'')
                {
                    if (_pos < _text.Length && _text[_pos] == '\'') { sb.Append('\''); _pos++; continue; }
                    break;
                }
                sb.Append(ch);
            }
            return DecodeString(sb.ToString());
        }

        private static string DecodeString(string s)
        {
            if (s.IndexOf('\\') < 0)
                return s;
            var sb = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 3 < s.Length && s[i + 1] == 'X' && s[i + 2] == '2' && s[i + 3] == '\\')
                {
                    var end = s.IndexOf("\\X0\\", i + 4, StringComparison.Ordinal);
                    if (end < 0) end = s.Length;
                    for (var j = i + 4; j + 4 <= end; j += 4)
                        sb.Append((char)Convert.ToInt32(s.Substring(j, 4), 16));
                    i = end + 3;
                }
                else if (s[i] == '\\' && i + 4 < s.Length && s[i + 1] == 'X' && s[i + 2] == '\\')
                {
                    sb.Append((char)Convert.ToInt32(s.Substring(i + 3, 2), 16));
                    i += 4;
                }
                else if (s[i] == '\\' && i + 3 < s.Length && s[i + 1] == 'S' && s[i + 2] == '\\')
                {
                    sb.Append((char)(s[i + 3] + 128));
                    i += 3;
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }

        private void SkipBalanced()
        {
            var depth = 0;
            do
            {
                var ch = _text[_pos++];
                if (ch == '\'')
                {
                    _pos--;
                    ReadString();
                }
                else if (ch == '(') depth++;
                else if (ch == ')') depth--;
            } while (depth > 0);
        }

        private string ReadName() => ReadWhile(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-').ToUpperInvariant();

        private string ReadWhile(Func<char, bool> predicate)
        {
            var start = _pos;
            while (_pos < _text.Length && predicate(_text[_pos]))
                _pos++;
            return _text.Substring(start, _pos - start);
        }

        private bool TryKeyword(string keyword)
        {
            if (string.CompareOrdinal(_text, _pos, keyword, 0, keyword.Length) != 0)
                return false;
            var after = _pos + keyword.Length;
            if (after < _text.Length && (char.IsLetterOrDigit(_text[after]) || _text[after] == '_'))
                return false;
            _pos = after;
            return true;
        }

        private char Peek() => _pos < _text.Length ? _text[_pos] : '\0';

        private void Expect(char c)
        {
            SkipSpace();
            if (Peek() != c)
                throw new FormatException($"'{c}' expected at {_pos}.");
            _pos++;
        }

        private void SkipSpace()
        {
            while (_pos < _text.Length)
            {
                if (char.IsWhiteSpace(_text[_pos])) { _pos++; continue; }
                if (_text[_pos] == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '*')
                {
                    var end = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
                    _pos = end < 0 ? _text.Length : end + 2;
                    continue;
                }
                break;
            }
        }
    }
}
