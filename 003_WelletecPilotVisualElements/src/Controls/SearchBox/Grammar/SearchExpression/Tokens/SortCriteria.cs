/*
 * Holds one sort criterion gathered while parsing a search expression: the direction flag, the
 * field name, and the field's source and type.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    public class SortCriteria
    {
        public bool Ascending
        {
            get; set;
        }

        public SortFieldSource SortFieldSource
        {
            get; set;
        }

        public SortFieldType SortFieldType
        {
            get; set;
        }

        public string FieldName
        {
            get; set;
        }
    }
}
