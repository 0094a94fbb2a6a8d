/*
 * Provides two string helpers: one strips a string down to characters usable in a XAML name, and
 * the other fills named placeholders from an attribute dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.BimViewer.Tools
{
    public static class StringExtensions
    {
        public static string GetXamlName(this string value)
        {
            // Keeps only letters and digits: "Part-1 A" becomes "Part1A".
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        public static string Format(this string format, IDictionary<string, object> attributes,
            bool allowSkipMissingAttributes = true)
        {
            // Formattable values are formatted with the current culture.
            return format.Format(attributes, CultureInfo.CurrentCulture, allowSkipMissingAttributes);
        }

        public static string Format(this string format, IDictionary<string, object> attributes,
            IFormatProvider defaulfFormatProvider, bool allowSkipMissingAttributes)
        {
            var sb = new System.Text.StringBuilder(format);
            // Each {key} or {key:format} placeholder is matched up to its first closing brace, and
            // the full list is built before any replacement.
            foreach (var formatKey in Regex.Matches(format, @"\{(.+?)\}").Cast<Match>()
                    .Select(matche => matche.Groups[1].Value)
                    .ToList())
            {
                // Only the first colon separates key from format, so {Time:HH:mm} is formatted
                // with "HH:mm".
                var parts = formatKey.Split(new[] { ':' }, 2);
                if (parts.Length == 0)
                    continue;
                // A missing or null value becomes an empty string when skipping is allowed;
                // otherwise the whole result is an empty string.
                var attr = attributes.ContainsKey(parts[0]) && attributes[parts[0]] != null
                    ? attributes[parts[0]]
                    : (allowSkipMissingAttributes ? string.Empty : null);
                if (attr == null)
                    return string.Empty;

                var formatter = attr as IFormattable;
                var formatString = "{" + formatKey + "}";
                var format2 = parts.Length == 2 ? parts[1] : string.Empty;
                // Replace swaps every occurrence, so a placeholder repeated in the format is
                // filled everywhere in the first pass.
                if (formatter != null)
                    sb.Replace(formatString, formatter.ToString(format2, defaulfFormatProvider));
                else
                    sb.Replace(formatString, attr?.ToString());
            }

            // Trailing blanks left by empty values are removed: "{Name} {Unit}" with only Name="A"
            // gives "A".
            return sb.ToString().TrimEnd();
        }
    }
}
