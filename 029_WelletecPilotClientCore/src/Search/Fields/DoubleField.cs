using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле с дробным числом
    /// </summary>
    public class DoubleField : IField<double>, IAnyOfField<double>, IRangeField<double>
    {
        /// <summary>
        /// Wraps the toolkit's double field and keeps one wrapper type per search term kind.
        /// </summary>
        private readonly SDK.Search.Fields.DoubleField _doubleField;

        public DoubleField(SDK.Search.Fields.DoubleField doubleField)
        {
            // Rejects null at construction, so the search methods never meet a missing field.
            if (doubleField == null)
                throw new ArgumentNullException(nameof(doubleField));
            _doubleField = doubleField;
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Число указанное в поле будет равно заданному</returns>
        public CommonSearchTerm Be(double value)
        {
            // Exact equality on a double; values that differ only by rounding will not match.
            return new SimpleSearchTerm(_doubleField.Be(value));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Число присутствует в объекте </returns>
        public CommonSearchTerm Exists()
        {
            // Presence test built only from the field name.
            return new ExistsTerm(new SdkExistsTerm(_doubleField.FieldName));
        }

        /// <summary>
        /// Равно заданным значениям 
        /// </summary>
        /// <remarks>При указании нескольких значений происходит поиск в диапазоне, где первое значение меньшее, а последнее - большее</remarks>
        /// <returns> Число указанное в поле будет равно заданным значениям</returns>
        public CommonSearchTerm BeAnyOf(params double[] values)
        {
            // The values go straight to the toolkit; an empty array is not treated specially here.
            return new AnyOfSearchTerm(_doubleField.BeAnyOf(values));
        }

        /// <summary>
        /// Попадает в диапазон
        /// </summary>
        /// <returns> Число попадет в диапазон</returns>
        public CommonSearchTerm BeInRange(double @from, double to)
        {
            // Bounds are passed through unchanged; order and inclusiveness are left to the
            // toolkit.
            return new RangeSearchTerm(_doubleField.BeInRange(from, to));
        }
    }
}
