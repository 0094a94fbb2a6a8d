using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Boolean indexed as a string attribute holding "True" or "False".
    /// </summary>
    public class BoolAsStringAttributeField : FieldBase, IField<bool>
    {
        public BoolAsStringAttributeField(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(FieldName, value.ToString());
        }
    }
}
