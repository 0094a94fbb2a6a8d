using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.SDK.Search.SearchTerms
{
    /// <summary>
    /// The field has any value. Rendered as a range open at both ends, which the search side
    /// treats as "the field exists".
    /// </summary>
    public class ExistsTerm : ISearchTerm
    {
        public ExistsTerm(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }

        public string ToLuceneString()
        {
            return LuceneHelper.EscapeFieldName(FieldName) + ":[* TO *]";
        }
    }
}
