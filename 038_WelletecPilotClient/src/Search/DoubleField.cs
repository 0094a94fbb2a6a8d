/*
 * Client wrapper over an SDK double field that offers exact, any-of, range and existence terms.
 * Each method has the wrapped field build the SDK term and wraps it in the matching client type:
 * SimpleSearchTerm, AnyOfSearchTerm, RangeSearchTerm or ExistsTerm.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class DoubleField : IField<double>, IAnyOfField<double>, IRangeField<double>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.DoubleField _doubleField;

        /// <summary>
        /// Public, unlike the internal constructors of Int32Field, Int32To64Field and Int64Field,
        /// so any caller can wrap its own SDK double field.
        /// </summary>
        public DoubleField(Welletec.Pilot.SDK.Search.Fields.DoubleField doubleField)
        {
            if (doubleField == null)
            {
                throw new ArgumentNullException(nameof(doubleField));
            }

            _doubleField = doubleField;
        }

        public ISearchTerm Be(double value)
        {
            return new SimpleSearchTerm(_doubleField.Be(value));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_doubleField.FieldName));
        }

        public ISearchTerm BeAnyOf(params double[] values)
        {
            return new AnyOfSearchTerm(_doubleField.BeAnyOf(values));
        }

        public ISearchTerm BeInRange(double from, double to)
        {
            return new RangeSearchTerm(_doubleField.BeInRange(from, to));
        }
    }
}
