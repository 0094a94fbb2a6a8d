/*
 * Adapts the SDK's Int64-backed boolean field to BoolField; AttributeFields.Bool returns this
 * type. Each request is delegated to the SDK and the result is wrapped in a ClientCore term.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsInt64Field : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field _field;

        public BoolAsInt64Field(Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field field)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));

            _field = field;
        }

        public override ISearchTerm Be(bool value)
        {
            // The true or false value goes to the SDK unchanged, and the SDK encodes it.
            return new SimpleSearchTerm(_field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            // Only the field name is used, so the term does not depend on the value encoding.
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
