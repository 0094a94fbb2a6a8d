/*
 * Exposes a boolean search field backed by an SDK BoolAsInt32Field and turns each query it builds
 * into a client search term. Equality becomes a SimpleSearchTerm, and presence becomes an
 * ExistsTerm built over the SDK field's name.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsInt32Field : BoolField
    {
        private readonly SDK.Search.Fields.BoolAsInt32Field _int32Field;

        public BoolAsInt32Field(SDK.Search.Fields.BoolAsInt32Field int32Field)
        {
            // Null is rejected here, so Be and Exists can use the field without checking it.
            if (int32Field == null)
                throw new ArgumentNullException(nameof(int32Field));
            _int32Field = int32Field;
        }

        public override CommonSearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_int32Field.Be(value));
        }

        public override CommonSearchTerm Exists()
        {
            return new ExistsTerm(new SdkExistsTerm(_int32Field.FieldName));
        }
    }
}
