using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Boolean indexed as an Int32 number, 1 for true and 0 for false.
    /// </summary>
    public class BoolAsInt32Field : FieldBase, IField<bool>
    {
        public BoolAsInt32Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(FieldName, Int32Value(value ? 1 : 0));
        }
    }
}
