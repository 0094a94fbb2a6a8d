/*
 * Gives callers an int-typed API over the SDK Int32To64Field. Equality, range, set-membership and
 * existence terms are each delegated to the SDK and wrapped in a ClientCore term class.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class Int32To64Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int32To64Field _field;

        internal Int32To64Field(Welletec.Pilot.SDK.Search.Fields.Int32To64Field field)
        {
            // Rejecting null at construction lets every method use _field without checks.
            _field = field ?? throw new ArgumentNullException(nameof(field));
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }

        public ISearchTerm BeInRange(int @from, int to)
        {
            // Bounds reach the SDK in the order given; this wrapper neither checks nor reorders
            // them.
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            // The params array reaches the SDK unchanged.
            return new AnyOfSearchTerm(_field.BeAnyOf(values));
        }
    }
}
