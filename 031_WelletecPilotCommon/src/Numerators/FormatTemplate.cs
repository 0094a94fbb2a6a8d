/*
 * Parses a template once into an ordered list of segments. Each segment is either literal text or
 * a placeholder with a keyword, an optional alignment and an optional format. Parse walks the
 * string one character at a time, collecting literal text until a placeholder opens, then passes
 * the braced text to ParsePlaceholder. FormatValue is used separately on each resolved value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// A template split into literal text and placeholders. The syntax is that of string.Format
    /// with names instead of indexes: "{keyword}", "{keyword:format}", "{keyword,alignment}" or
    /// "{keyword,alignment:format}"; "{{" and "}}" stand for literal braces. For example
    /// "INV-{CurrentDate:yyyy}-{Counter:D5}" has the placeholders CurrentDate and Counter.
    /// </summary>
    internal sealed class FormatTemplate
    {
        private FormatTemplate(IReadOnlyList<Segment> segments)
        {
            Segments = segments;
        }

        public IReadOnlyList<Segment> Segments { get; }

        public static FormatTemplate Parse(string format)
        {
            var segments = new List<Segment>();
            var literal = new StringBuilder();
            var i = 0;
            while (i < format.Length)
            {
                var c = format[i];
                if (c == '{')
                {
                    // This is checked before any closing brace is looked for, so "{{x}" becomes
                    // the literal "{x}" rather than a placeholder.
                    if (i + 1 < format.Length && format[i + 1] == '{')
                    {
                        literal.Append('{');
                        i += 2;
                        continue;
                    }

                    // A placeholder ends at the first '}' after it, so its body cannot contain a
                    // closing brace. A '{' with no later '}' throws FormatException with its
                    // position.
                    var end = format.IndexOf('}', i + 1);
                    if (end < 0)
                        throw new FormatException($"Placeholder at position {i} is not closed: {format}");

                    // Pending text is flushed first so segments stay in source order; adjacent
                    // placeholders get no empty text segment between them.
                    if (literal.Length > 0)
                    {
                        segments.Add(Segment.Text(literal.ToString()));
                        literal.Clear();
                    }

                    // The length end - i + 1 keeps both braces; for example, i = 4 and end = 12
                    // take nine characters.
                    segments.Add(ParsePlaceholder(format.Substring(i, end - i + 1)));
                    i = end + 1;
                    continue;
                }

                if (c == '}')
                {
                    // A lone closing brace is kept as it is; a doubled one is a literal brace.
                    literal.Append('}');
                    i += i + 1 < format.Length && format[i + 1] == '}' ? 2 : 1;
                    continue;
                }

                literal.Append(c);
                i++;
            }

            // Flushes trailing text; an empty template yields no segments at all.
            if (literal.Length > 0)
                segments.Add(Segment.Text(literal.ToString()));

            return new FormatTemplate(segments);
        }

        /// <summary>
        /// The colon is searched before the comma, so a comma inside the format stays part of the
        /// format: "{Sum,10:#,0}" gives keyword Sum, alignment 10 and format "#,0".
        /// </summary>
        private static Segment ParsePlaceholder(string source)
        {
            var body = source.Substring(1, source.Length - 2);
            string format = null;
            var colon = body.IndexOf(':');
            if (colon >= 0)
            {
                format = body.Substring(colon + 1);
                body = body.Substring(0, colon);
            }

            int? alignment = null;
            var comma = body.IndexOf(',');
            if (comma >= 0)
            {
                // The text is trimmed first, so "{A, -5}" gives -5. Text that does not parse as an
                // integer leaves the alignment null, but the keyword is still cut at the comma.
                if (int.TryParse(body.Substring(comma + 1).Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
                    alignment = value;
                body = body.Substring(0, comma);
            }

            // The keyword is trimmed, but the format is kept as written, spaces included.
            return Segment.Placeholder(source, body.Trim(), alignment, format);
        }

        /// <summary>
        /// Writes a resolved value with the placeholder's format and alignment.
        /// </summary>
        public static string FormatValue(object value, string format, int? alignment)
        {
            string text;
            // A format applies only to IFormattable values and uses the current culture. Other
            // values, and any value with no format, go through Convert.ToString, and null becomes
            // an empty string.
            if (value is IFormattable formattable && !string.IsNullOrEmpty(format))
                text = formattable.ToString(format, CultureInfo.CurrentCulture);
            else
                text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

            if (alignment == null)
                return text;

            // A negative alignment pads on the right, a positive one on the left. Padding never
            // truncates, so "abc" with 2 stays "abc" and with -5 becomes "abc  ".
            return alignment.Value < 0 ? text.PadRight(-alignment.Value) : text.PadLeft(alignment.Value);
        }

        internal sealed class Segment
        {
            private Segment(string source, string keyword, int? alignment, string format)
            {
                Source = source;
                Keyword = keyword;
                Alignment = alignment;
                Format = format;
            }

            public static Segment Text(string text) => new Segment(text, null, null, null);

            public static Segment Placeholder(string source, string keyword, int? alignment, string format) =>
                new Segment(source, keyword, alignment, format);

            /// <summary>
            /// The literal text, or the placeholder as written, braces included.
            /// </summary>
            public string Source { get; }

            /// <summary>
            /// Null for literal text.
            /// </summary>
            public string Keyword { get; }

            public int? Alignment { get; }

            public string Format { get; }

            /// <summary>
            /// "{}" still counts as a placeholder, since its keyword is an empty string rather than
            /// null.
            /// </summary>
            public bool IsPlaceholder => Keyword != null;
        }
    }
}
