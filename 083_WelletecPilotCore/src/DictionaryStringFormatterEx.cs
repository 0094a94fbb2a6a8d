/*
 * Builds a case-insensitive table of attribute values, skipping null and empty-string values. When
 * asked, it fills the placeholder names missing from that table with empty text. The format and
 * the table then go to the XpsRender formatter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Fills "{name}" or "{name:format}" placeholders from attribute values, as the text labels and
    /// titles show them. With hideIfEmptyValue a placeholder whose attribute has no value gives an
    /// empty text; otherwise it stays as written.
    /// </summary>
    public static class DictionaryStringFormatterEx
    {
        public static string Format(this string format, IDictionary<string, DValue> attributes, bool hideIfEmptyValue)
        {
            return Format(format, attributes, CultureInfo.CurrentCulture, hideIfEmptyValue);
        }

        public static string Format(this string format, IDictionary<string, DValue> attributes, IFormatProvider defaultFormatProvider, bool hideIfEmptyValue)
        {
            // A null or empty format, or no attributes, returns the format unchanged, so its
            // placeholders stay as written even with hideIfEmptyValue.
            if (string.IsNullOrEmpty(format) || attributes == null)
            {
                return format;
            }

            // Keys are matched regardless of case, so a lookup of "Name" finds the attribute key
            // "name".
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var attribute in attributes)
            {
                var value = attribute.Value?.Value;
                if (value == null || value is string text && text.Length == 0)
                {
                    continue;
                }
                values[attribute.Key] = value;
            }

            if (hideIfEmptyValue)
            {
                // The lazy pattern takes the text of each brace group and keeps the part before
                // the first colon, so "{date:dd.MM}" yields "date". A name already present in
                // values keeps its value.
                var names = Regex.Matches(format, @"\{(.+?)\}").Cast<Match>().Select(match => match.Groups[1].Value.Split(new[] { ':' }, 2)[0]);
                foreach (var name in names.Where(name => !values.ContainsKey(name)).ToList())
                {
                    values[name] = string.Empty;
                }
            }

            return Welletec.Pilot.XpsRender.BarcodeLabels.DictionaryStringFormatterEx.Format(format, values, defaultFormatProvider);
        }
    }
}
