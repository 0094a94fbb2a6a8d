using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле с целым числом
    /// </summary>
    public class Int64Field : IField<long>, IRangeField<long>, IAnyOfField<long>
    {
        /// <summary>
        /// Same operations as Int32Field but for long values.
        /// </summary>
        private readonly SDK.Search.Fields.Int64Field _int64Field;

        internal Int64Field(SDK.Search.Fields.Int64Field int64Field)
        {
            // Checked once here, so the search methods need no null check of their own.
            if (int64Field == null)
                throw new ArgumentNullException(nameof(int64Field));
            _int64Field = int64Field;
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Число указанное в поле будет равно заданному</returns>
        public CommonSearchTerm Be(long value)
        {
            // Exact match on a 64-bit value.
            return new SimpleSearchTerm(_int64Field.Be(value));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Число присутствует в объекте</returns>
        public CommonSearchTerm Exists()
        {
            // Presence test from the field name only.
            return new ExistsTerm(new SdkExistsTerm(_int64Field.FieldName));
        }

        /// <summary>
        /// Попадает в диапазон
        /// </summary>
        /// <returns> Вхождение числа в диапазон. Если <b>from</b> или <b>to</b> равны <c>null</c>, 
        /// то проверяются числа больше или меньше заданного значение соответственно.</returns>
        public CommonSearchTerm BeInRange(long @from, long to)
        {
            // Both bounds are non-nullable longs, so open-ended ranges are not possible through
            // this method.
            return new RangeSearchTerm(_int64Field.BeInRange(from, to));
        }

        /// <summary>
        /// Равно заданным значениям 
        /// </summary>
        /// <remarks>При указании нескольких значений происходит поиск в диапазоне, где первое значение меньшее, а последнее - большее</remarks>
        /// <returns> Число указанное в поле будет равно одному из значений отмеченных в фильтре</returns>
        public CommonSearchTerm BeAnyOf(params long[] values)
        {
            // The values are passed together to the toolkit's BeAnyOf, which decides how they are
            // combined.
            return new AnyOfSearchTerm(_int64Field.BeAnyOf(values));
        }
    }
}
