/*
 * Wraps the SDK DoubleField and offers equality, set-membership, range and existence terms. Each
 * is delegated to the SDK and wrapped in the matching ClientCore term class, so the query builder
 * can render it.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class DoubleField : IField<double>, IAnyOfField<double>, IRangeField<double>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.DoubleField _doubleField;

        /// <summary>
        /// Public, unlike the constructors of the other numeric fields, so callers may wrap an SDK
        /// field directly; null is rejected.
        /// </summary>
        public DoubleField(Welletec.Pilot.SDK.Search.Fields.DoubleField doubleField)
        {
            if (doubleField == null) throw new ArgumentNullException(nameof(doubleField));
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

        /// <summary>
        /// Thanks to params, values can be passed inline or as an array; the array goes to the SDK
        /// unchanged.
        /// </summary>
        public ISearchTerm BeAnyOf(params double[] values)
        {
            return new AnyOfSearchTerm(_doubleField.BeAnyOf(values));
        }

        /// <summary>
        /// No check or swapping of from and to happens in this wrapper.
        /// </summary>
        public ISearchTerm BeInRange(double from, double to)
        {
            return new RangeSearchTerm(_doubleField.BeInRange(from, to));
        }
    }
}
