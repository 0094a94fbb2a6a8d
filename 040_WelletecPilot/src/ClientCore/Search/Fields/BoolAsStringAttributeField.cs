/*
 * Adapts the SDK boolean field that is backed by a string attribute to the common BoolField API,
 * so callers query it the same way as the integer-backed variants. Every request is delegated to
 * the SDK.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsStringAttributeField : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsStringAttributeField _field;

        public BoolAsStringAttributeField(Welletec.Pilot.SDK.Search.Fields.BoolAsStringAttributeField field)
        {
            // Fails at construction instead of on the first query.
            if (field == null) throw new ArgumentNullException(nameof(field));

            _field = field;
        }

        public override ISearchTerm Be(bool value)
        {
            // The SDK field turns the bool into its string form; this wrapper adds only the
            // SimpleSearchTerm type.
            return new SimpleSearchTerm(_field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            // The existence term takes only the field name.
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
