/*
 * Fills {Name} and {Name:format} placeholders in a string from a dictionary, matching names
 * case-insensitively. The object overload applies the format part to dates and numbers, while the
 * string overload drops it and inserts the text. A name missing from the dictionary leaves its
 * placeholder unchanged. The two-argument overloads return the input for a null dictionary and
 * otherwise pass the current culture on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public static class DictionaryStringFormatterEx
    {
        public static string Format(this string format, IDictionary<string, string> attributes)
        {
            if (attributes == null)
            {
                return format;
            }

            return Format(format, attributes, CultureInfo.CurrentCulture);
        }

        public static string Format(this string format, IDictionary<string, object> attributes)
        {
            if (attributes == null)
            {
                return format;
            }

            return Format(format, attributes, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A placeholder runs from a brace to the nearest closing brace. Text with no placeholder
        /// is returned unchanged.
        /// </summary>
        public static string Format(this string format, IDictionary<string, object> attributes, IFormatProvider defaultFormatProvider)
        {
            if (Regex.IsMatch(format, @"\{(.+?)\}"))
            {
                var result = new StringBuilder(format);
                var matches = Regex.Matches(format, @"\{(.+?)\}").Cast<Match>().Select(match => match.Groups[1].Value).ToList();
                foreach (var match in matches)
                {
                    // Splitting at the first colon only keeps colons inside a format, such as
                    // "HH:mm", intact.
                    var fragments = match.Split(new[] { ':' }, 2);
                    if (fragments.Length != 0)
                    {
                        // Copying into an OrdinalIgnoreCase dictionary makes lookups
                        // case-insensitive. Keys that differ only by case make this copy throw.
                        attributes = new Dictionary<string, object>(attributes, StringComparer.OrdinalIgnoreCase);

                        // A missing name maps to its own placeholder text, so the replacement
                        // writes it back unchanged. A null value skips replacement.
                        var attributeValue = attributes.ContainsKey(fragments[0]) ? attributes[fragments[0]] : "{" + match + "}";
                        if (attributeValue != null)
                        {
                            var attributeReplaceForm = "{" + match + "}";
                            if (fragments.Length > 1)
                            {
                                // DateTime, long, double and decimal use ToString(format) in the
                                // current culture. Example: "{Count:D5}" with long 42 gives
                                // "00042". A string ignores the format, and any other type, int
                                // included, leaves the placeholder in place.
                                if (attributeValue is DateTime)
                                {
                                    result.Replace(attributeReplaceForm, ((DateTime)attributeValue).ToString(fragments[1]));
                                }
                                else if (attributeValue is long)
                                {
                                    result.Replace(attributeReplaceForm, ((long)attributeValue).ToString(fragments[1]));
                                }
                                else if (attributeValue is double)
                                {
                                    result.Replace(attributeReplaceForm, ((double)attributeValue).ToString(fragments[1]));
                                }
                                else if (attributeValue is decimal)
                                {
                                    result.Replace(attributeReplaceForm, ((decimal)attributeValue).ToString(fragments[1]));
                                }
                                else if (attributeValue is string)
                                {
                                    result.Replace(attributeReplaceForm, attributeValue.ToString());
                                }
                            }
                            else
                            {
                                // StringBuilder.Replace swaps every occurrence, so a repeated
                                // placeholder is filled on its first pass.
                                result.Replace(attributeReplaceForm, attributeValue.ToString());
                            }
                        }
                    }
                }

                return result.ToString();
            }

            return format;

        }

        /// <summary>
        /// Expects a non-null dictionary. The name is the text before the first colon, anything
        /// after it is ignored, and the value is inserted verbatim. Example: "{Name:upper}" with
        /// Name "W1" gives "W1". A null value removes the placeholder.
        /// </summary>
        public static string Format(this string format, IDictionary<string, string> attributes, IFormatProvider defaultFormatProvider)
        {
            var result = new StringBuilder(format);
            var matches = Regex.Matches(format, @"\{(.+?)\}").Cast<Match>().Select(match => match.Groups[1].Value).ToList();
            foreach (var match in matches)
            {
                var fragments = match.Split(new[] { ':' });
                if (fragments.Length != 0)
                {
                    attributes = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);

                    var attributeValue = attributes.ContainsKey(fragments[0]) ? attributes[fragments[0]] : "{" + match + "}";
                    var attributeReplaceForm = "{" + match + "}";
                    
                    result.Replace(attributeReplaceForm, attributeValue);
                }
            }

            return result.ToString();
        }
    }
}
