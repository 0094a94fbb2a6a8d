/*
 * Fills named placeholders in a format string with values looked up through the keyword provider.
 * Each distinct name is rewritten to a positional index, and string.Format then renders the
 * result, so any format spec after the name still applies. The dictionary overload copies its
 * pairs into a DObject's attributes and calls the object overload.
 */
namespace Welletec.Pilot.Core
{
    using System;
	using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Welletec.Pilot.DataClasses;

    public class NumeratorFormatter
    {
        /// <summary>
        /// Matches an odd run of opening braces followed by an identifier: "{{name" is not matched,
        /// while "{{{name" is, so its leading "{{" stays a literal brace.
        /// </summary>
        private static readonly Regex FormatRegex = new Regex(@"(?<!\{)(?>\{\{)*\{[a-zA-Z_$][a-zA-Z_$0-9]*", RegexOptions.Compiled);
        private readonly INumeratorKeywordProvider _keywordProvider;


        public NumeratorFormatter(INumeratorKeywordProvider keywordProvider)
        {
            _keywordProvider = keywordProvider;
        }


        public string Format(string formatString, Dictionary<string, string> values)
        {
            var dObj = new DObject();
            if (values != null)
            {
                foreach (var keyValue in values)
                {
                    dObj.Attributes[keyValue.Key] = keyValue.Value;
                }
            }
            return this.Format(dObj, formatString);
        }

        public string Format(INObject obj, string formatString)
        {
            // Index i holds the value of the i-th distinct placeholder.
            var sortedKeywords = new List<object>();
            var replacements = new Dictionary<string, string>();
            var matches = FormatRegex.Matches(formatString);
            foreach (Match match in matches)
            {
                // For "{code:D3}-{code}" one value is fetched and the string becomes "{0:D3}-{0}".
                if (replacements.ContainsKey(match.Value))
                {
                    continue;
                }
                // Trim strips every leading brace, so "{{{id" gives "id".
                var keyword = match.Value.Trim('{');
                var value = _keywordProvider.GetValue(obj, keyword);
                // Rewrites "{name" to "{index" so string.Format can apply any format spec after
                // it. A repeated placeholder reuses the index of its first occurrence.
                replacements.Add(match.Value, match.Value.Replace(keyword, sortedKeywords.Count.ToString()));
                sortedKeywords.Add(value);
            }

            // Each whole match is rewritten in place, so names that prefix others stay intact.
            var newFormatString = FormatRegex.Replace(formatString, m => replacements[m.Value]);
            // CurrentUICulture sets how numbers and dates are rendered.
            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, newFormatString, sortedKeywords.ToArray());
        }
    }
}
