/*
 * Evaluates a wildcard query against one document by turning its pattern into an anchored regular
 * expression built once per runner. Each analyzed value or token of the field is tested on its
 * own, and the first match ends the search.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class WildcardQueryRunner : IQueryRunner
    {
        private readonly WildcardQuery _wildcardQuery;
        private readonly Analyzer _analyzer;
        private readonly Regex _regex;

        public WildcardQueryRunner(WildcardQuery wildcardQuery, Analyzer analyzer)
        {
            _wildcardQuery = wildcardQuery ?? throw new ArgumentNullException(nameof(wildcardQuery));
            _analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
            // Built once in the constructor so each Run reuses the same regex.
            _regex = WildcardToRegex(wildcardQuery.Term.Bytes.Utf8ToString());
        }
        public bool Run(Document document)
        {
            var fields = document.GetDataOnlyFields(_wildcardQuery.Field);
            foreach (var field in fields)
            {
                var values = field.GetFieldValues(_analyzer);
                foreach (var value in values)
                {
                    // The pattern must match a whole token, not a substring of one.
                    if (_regex.IsMatch(value.BytesRef.Utf8ToString()))
                        return true;
                }
            }
            return false;
        }

        public IEnumerable<string> ExtractFieldNames()
        {
            yield return _wildcardQuery.Field;
        }
        private static Regex WildcardToRegex(string value)
        {
            // Everything is escaped first, and then only the escaped "?" and "*" become "." and
            // ".*". For example, "ab*c?" becomes "^ab.*c.$", which matches "abxyzcq" but not
            // "abc".
            var pattern = Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*");
            // No IgnoreCase option is set, so matching is case-sensitive.
            return new Regex("^" + pattern + "$", RegexOptions.CultureInvariant);
        }
    }
}
