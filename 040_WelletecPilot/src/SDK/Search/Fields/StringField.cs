using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Text field. Values go into the query as given, so callers escape keywords or quote phrases
    /// themselves.
    /// </summary>
    public class StringField : FieldBase, IField<string>, IContainsAllField<string>
    {
        public StringField(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(string value)
        {
            return new SimpleSearchTerm(FieldName, value);
        }

        public ISearchTerm ContainsAll(params string[] values)
        {
            return new ContainsAllSearchTerm(FieldName, values.Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
