/*
 * Wraps an SDK Int32Field and offers equality, range, set-membership and existence terms.
 * ObjectFields builds it for type, creator, person and position ids, and AttributeFields.OrgUnit
 * builds it too. The comparer is chosen on the SDK field, not in this class.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class Int32Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int32Field _int32Field;

        /// <summary>
        /// Internal, so outside code gets instances from the static field factories; rejecting null
        /// lets every method use the field directly.
        /// </summary>
        internal Int32Field(Welletec.Pilot.SDK.Search.Fields.Int32Field int32Field)
        {
            _int32Field = int32Field ?? throw new ArgumentNullException(nameof(int32Field));
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(_int32Field.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_int32Field.FieldName));
        }

        public ISearchTerm BeInRange(int @from, int to)
        {
            // Bounds are passed through in the order given, with no validation here.
            return new RangeSearchTerm(_int32Field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            // Each int goes to the SDK unchanged; this wrapper only marks the result as an any-of
            // term.
            return new AnyOfSearchTerm(_int32Field.BeAnyOf(values));
        }
    }
}
