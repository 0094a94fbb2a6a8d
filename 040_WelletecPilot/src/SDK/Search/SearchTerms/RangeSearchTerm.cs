using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.SDK.Search.SearchTerms
{
    /// <summary>
    /// The field value lies between the bounds, both included, e.g. "a:[&amp;#64;1 TO &amp;#64;9]".
    /// </summary>
    public class RangeSearchTerm : ISearchTerm
    {
        private readonly string _from;
        private readonly string _to;

        public RangeSearchTerm(string fieldName, string from, string to)
        {
            FieldName = fieldName;
            _from = from;
            _to = to;
        }

        public string FieldName { get; }

        public string ToLuceneString()
        {
            return LuceneHelper.EscapeFieldName(FieldName) + ":[" + _from + " TO " + _to + "]";
        }
    }
}
