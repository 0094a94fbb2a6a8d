using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.SDK.Search.SearchTerms
{
    /// <summary>
    /// The field holds every one of the values. With no values the term renders empty, and the
    /// query builders leave it out.
    /// </summary>
    public class ContainsAllSearchTerm : ISearchTerm
    {
        private readonly List<string> _values;

        public ContainsAllSearchTerm(string fieldName, IEnumerable<string> values)
        {
            FieldName = fieldName;
            _values = values.ToList();
        }

        public string FieldName { get; }

        public string ToLuceneString()
        {
            var field = LuceneHelper.EscapeFieldName(FieldName);
            return LuceneHelper.JoinAnd(_values.Select(x => field + ":" + x));
        }
    }
}
