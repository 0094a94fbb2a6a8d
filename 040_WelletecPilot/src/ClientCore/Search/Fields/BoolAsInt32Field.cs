/*
 * Adapts the SDK's Int32-backed boolean field to the ClientCore BoolField API. Equality and
 * existence requests go to the SDK, and the resulting terms are wrapped in ClientCore term types
 * that QueryBuilderFactory can render.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsInt32Field : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field _int32Field;

        public BoolAsInt32Field(Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field int32Field)
        {
            // Rejecting null here means Be and Exists can use _int32Field without checks.
            if (int32Field == null) throw new ArgumentNullException(nameof(int32Field));

            _int32Field = int32Field;
        }

        public override ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_int32Field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            // The existence term is built from the field name alone and does not depend on the
            // bool encoding.
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_int32Field.FieldName));
        }
    }
}
