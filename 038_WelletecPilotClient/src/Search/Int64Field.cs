/*
 * Client wrapper over an SDK Int64 field offering exact, range, any-of and existence terms on long
 * values. Each method has the wrapped field build the SDK term and wraps it in SimpleSearchTerm,
 * RangeSearchTerm, AnyOfSearchTerm or ExistsTerm. AttributeFields.Integer returns this type.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class Int64Field : IField<long>, IRangeField<long>, IAnyOfField<long>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int64Field _int64Field;

        internal Int64Field(Welletec.Pilot.SDK.Search.Fields.Int64Field int64Field)
        {
            if (int64Field == null)
            {
                throw new ArgumentNullException(nameof(int64Field));
            }

            _int64Field = int64Field;
        }

        public ISearchTerm Be(long value)
        {
            return new SimpleSearchTerm(_int64Field.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_int64Field.FieldName));
        }

        /// <summary>
        /// Both bounds go to the SDK field unchanged; no ordering check is done here.
        /// </summary>
        public ISearchTerm BeInRange(long from, long to)
        {
            return new RangeSearchTerm(_int64Field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params long[] values)
        {
            return new AnyOfSearchTerm(_int64Field.BeAnyOf(values));
        }
    }
}
