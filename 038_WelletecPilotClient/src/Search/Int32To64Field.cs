/*
 * Client field that takes int arguments like Int32Field, but delegates to an SDK Int32To64Field.
 * Exact, range, any-of and existence terms are all built by that SDK field and wrapped in client
 * term types. The constructor is internal, so instances are created inside the assembly.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class Int32To64Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.Int32To64Field _field;

        internal Int32To64Field(Welletec.Pilot.SDK.Search.Fields.Int32To64Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            _field = field;
        }

        public ISearchTerm Be(int value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }

        /// <summary>
        /// Bounds are passed through as ints; any widening is left to the SDK field.
        /// </summary>
        public ISearchTerm BeInRange(int @from, int to)
        {
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        public ISearchTerm BeAnyOf(params int[] values)
        {
            return new AnyOfSearchTerm(_field.BeAnyOf(values));
        }
    }
}
