/*
 * Matches a PrefixQuery against one Document. Every value of the query's field is analyzed, and
 * the document matches if any resulting token begins with the prefix bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search.QueryRunner
{
    public class PrefixQueryRunner : IQueryRunner
    {
        private readonly PrefixQuery _prefixQuery;
        private readonly Analyzer _analyzer;

        public PrefixQueryRunner(PrefixQuery prefixQuery, Analyzer analyzer)
        {
            _prefixQuery = prefixQuery ?? throw new ArgumentNullException(nameof(prefixQuery));
            _analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
        }

        public bool Run(Document document)
        {
            var fields = document.GetDataOnlyFields(_prefixQuery.Field);
            return fields.Any(field =>
            {
                var fieldValues = field.GetFieldValues(_analyzer);
                // The prefix is used as stored in the query; only the document side goes through
                // the analyzer.
                return fieldValues.Any(fieldValue =>
                    StartsWith(fieldValue.Item1, _prefixQuery.Prefix.Bytes));
            });
        }

        /// <summary>
        /// Compares raw bytes starting at each BytesRef's own Offset. An empty prefix matches every
        /// token, and a prefix longer than the value fails at once.
        /// </summary>
        private static bool StartsWith(BytesRef value, BytesRef prefix)
        {
            if (prefix.Length > value.Length) return false;
            for (int i = 0; i < prefix.Length; i++)
            {
                if (value.Bytes[value.Offset+i] != prefix.Bytes[prefix.Offset+i]) return false;
            }
            return true;
        }

        public IEnumerable<string> ExtractFieldNames()
        {
            yield return _prefixQuery.Field;
        }
    }
}
