/*
 * Integer field whose methods take int values and forward them unchanged to an SDK Int32To64Field,
 * wrapping each result by kind. Be goes into a SimpleSearchTerm, BeInRange into a RangeSearchTerm,
 * BeAnyOf into an AnyOfSearchTerm, and Exists into an ExistsTerm over the field name.
 */
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using System;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class Int32To64Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        private readonly SDK.Search.Fields.Int32To64Field _field;

        internal Int32To64Field(SDK.Search.Fields.Int32To64Field field)
        {
            // A null field throws here, so every method can use _field directly.
            _field = field ?? throw new ArgumentNullException(nameof(field));
        }

        public CommonSearchTerm Be(int value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public CommonSearchTerm Exists()
        {
            return new ExistsTerm(new SdkExistsTerm(_field.FieldName));
        }

        public CommonSearchTerm BeInRange(int from, int to)
        {
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        /// <summary>
        /// An empty params array is passed straight through, with no filtering done here.
        /// </summary>
        public CommonSearchTerm BeAnyOf(params int[] values)
        {
            return new AnyOfSearchTerm(_field.BeAnyOf(values));
        }
    }
}
