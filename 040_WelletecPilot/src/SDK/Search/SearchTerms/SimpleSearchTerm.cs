namespace Welletec.Pilot.SDK.Search.SearchTerms
{
    /// <summary>
    /// The field holds the value, e.g. "DObject.TypeId:&amp;#32;5". The value is written as given;
    /// the field formats and escapes it.
    /// </summary>
    public class SimpleSearchTerm : ISearchTerm
    {
        private readonly string _value;

        public SimpleSearchTerm(string fieldName, string value)
        {
            FieldName = fieldName;
            _value = value;
        }

        public string FieldName { get; }

        public string ToLuceneString()
        {
            return Tools.LuceneHelper.EscapeFieldName(FieldName) + ":" + _value;
        }
    }
}
