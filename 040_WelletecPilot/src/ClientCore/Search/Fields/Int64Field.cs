/*
 * Wraps the SDK Int64Field for long-valued queries, such as the byte-size fields in ObjectFields
 * and integer attributes from AttributeFields.Integer. Equality, range, set-membership and
 * existence terms are all delegated to the SDK.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class Int64Field : IField<long>, IRangeField<long>, IAnyOfField<long>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int64Field _int64Field;

        internal Int64Field(Welletec.Pilot.SDK.Search.Fields.Int64Field int64Field)
        {
            // Rejecting null up front means later calls never reach a null field.
            if (int64Field == null) throw new ArgumentNullException(nameof(int64Field));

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

        public ISearchTerm BeInRange(long from, long to)
        {
            // A size filter such as BeInRange(0, 1048576) passes both bounds unchanged to the SDK,
            // which builds the range term.
            return new RangeSearchTerm(_int64Field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params long[] values)
        {
            // The long values reach the SDK unchanged.
            return new AnyOfSearchTerm(_int64Field.BeAnyOf(values));
        }
    }
}
