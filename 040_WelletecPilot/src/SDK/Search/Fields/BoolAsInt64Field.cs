using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Boolean indexed as an Int64 number, 1 for true and 0 for false.
    /// </summary>
    public class BoolAsInt64Field : FieldBase, IField<bool>
    {
        public BoolAsInt64Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(FieldName, Int64Value(value ? 1L : 0L));
        }
    }
}
