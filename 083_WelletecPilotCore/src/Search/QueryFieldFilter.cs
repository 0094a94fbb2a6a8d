/*
 * Builds the set of field names that a Lucene query refers to, once at construction, and filters
 * fields by whether they are in that set. Boolean queries are walked clause by clause down to term
 * and multi-term queries, whose fields are collected.
 */
using System.Collections.Generic;
using Lucene.Net.Index;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    public class QueryFieldFilter : IFieldFilter
    {
        private readonly HashSet<string> _fields;

        public QueryFieldFilter(Query query)
        {
            _fields = GetFields(query);
        }

        public bool Accept(string fieldName)
        {
            return _fields.Contains(fieldName);
        }

        /// <summary>
        /// Attributes are not filtered, so every one passes whatever the query holds.
        /// </summary>
        public bool AcceptAttr(int typeId, string name)
        {
            return true;
        }

        private static HashSet<string> GetFields(Query query)
        {
            var result = new HashSet<string>();
            GetFieldsRecursive(query, result);
            return result;
        }

        private static void GetFieldsRecursive(Query query, HashSet<string> result)
        {
            // A query of any other type, or null, adds no field, so a query built only of such
            // parts leaves Accept rejecting every name.
            if (query is BooleanQuery boolQuery)
            {
                foreach (var clause in boolQuery.Clauses)
                {
                    GetFieldsRecursive(clause.Query, result);
                }
            }
            else if (query is TermQuery termQuery)
            {
                result.Add(termQuery.Term.Field);
            }
            else if (query is MultiTermQuery multiTermQuery)
            {
                result.Add(multiTermQuery.Field);
            }
        }
    }
}
