/*
 * Builds exact and any-of search terms for a Guid field by passing each identifier through
 * Guid.ToString(). That call gives the hyphenated 36-character form, which is compared against the
 * indexed text. The field has no range term.
 */
using System;
using System.Linq;
using Welletec.Pilot.SDK.Search.SearchTerms;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Identifiers are indexed in their default lower-case text form, e.g.
    /// "1b4e28ba-2fa1-11d2-883f-0016d3cca427".
    /// </summary>
    public class GuidField : FieldBase, IField<Guid>, IAnyOfField<Guid>
    {
        public GuidField(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public ISearchTerm Be(Guid value)
        {
            return new SimpleSearchTerm(FieldName, value.ToString());
        }

        public ISearchTerm BeAnyOf(params Guid[] values)
        {
            // The conversion is lazy and runs only when the term enumerates the values, with one
            // string per Guid in input order.
            return new AnyOfSearchTerm(FieldName, values.Select(x => x.ToString()));
        }
    }
}
