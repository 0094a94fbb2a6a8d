using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.ClientCore.Search
{
    /// <summary>
    /// One sort criterion of a search request, as the search box's sort tokens give it: what is
    /// sorted by (a date of the object or an attribute), the attribute's name and value type, and
    /// the direction.
    /// </summary>
    public class SortCriterion
    {
        public SortCriterion(SortFieldSource sortFieldSource, SortFieldType sortFieldType, string fieldName, bool ascending)
        {
            SortFieldSource = sortFieldSource;
            SortFieldType = sortFieldType;
            FieldName = fieldName;
            Ascending = ascending;
        }

        public SortFieldSource SortFieldSource { get; }

        public SortFieldType SortFieldType { get; }

        /// <summary>
        /// The attribute's name; empty when sorting by a date of the object.
        /// </summary>
        public string FieldName { get; }

        public bool Ascending { get; }
    }
}
