/*
 * Client wrapper over an SDK Int32 field offering exact, range, any-of and existence terms. Every
 * method delegates term building to the wrapped field and wraps the result in the matching client
 * term. AttributeFields.OrgUnit is one source of instances, since the constructor is internal.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class Int32Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int32Field _int32Field;

        internal Int32Field(Welletec.Pilot.SDK.Search.Fields.Int32Field int32Field)
        {
            if (int32Field == null)
            {
                throw new ArgumentNullException(nameof(int32Field));
            }

            _int32Field = int32Field;
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(_int32Field.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_int32Field.FieldName));
        }

        /// <summary>
        /// The @ only lets the keyword-like name from be used as a parameter; both bounds pass
        /// unchanged to the SDK field, and no check that from is not above to is made here.
        /// </summary>
        public ISearchTerm BeInRange(int @from, int to)
        {
            return new RangeSearchTerm(_int32Field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            return new AnyOfSearchTerm(_int32Field.BeAnyOf(values));
        }
    }
}
