using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using System;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле с целым числом
    /// </summary>
    public class Int32Field : IField<int>, IRangeField<int>, IAnyOfField<int>
    {
        /// <summary>
        /// Int32 field supporting equality, range, any-of and presence.
        /// </summary>
        private readonly SDK.Search.Fields.Int32Field _int32Field;

        internal Int32Field(SDK.Search.Fields.Int32Field int32Field)
        {
            // A null toolkit field throws before the object is built.
            _int32Field = int32Field ?? throw new ArgumentNullException(nameof(int32Field));
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Число указанное в поле будет равно заданному</returns>
        public CommonSearchTerm Be(int value)
        {
            // Exact match on a single integer.
            return new SimpleSearchTerm(_int32Field.Be(value));
        }


        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Число присутствует в объекте</returns>
        public CommonSearchTerm Exists()
        {
            // Presence test that uses only the field name.
            return new ExistsTerm(new SdkExistsTerm(_int32Field.FieldName));
        }

        /// <summary>
        /// Попадает в диапазон
        /// </summary>
        /// <returns> Вхождение числа в диапазон. Если <b>from</b> или <b>to</b> равны <c>null</c>, 
        /// то проверяются числа больше или меньше заданного значение соответственно.</returns>
        public CommonSearchTerm BeInRange(int @from, int to)
        {
            // The parameters are non-nullable ints, so an open-ended bound cannot be passed here;
            // both ends are always given.
            return new RangeSearchTerm(_int32Field.BeInRange(from, to));
        }

        /// <summary>
        /// Равно заданным значениям 
        /// </summary>
        /// <remarks>При указании нескольких значений происходит поиск в диапазоне, где первое значение меньшее, а последнее - большее</remarks>
        /// <returns> Число указанное в поле будет равно одному из значений отмеченных в фильтре</returns>
        public CommonSearchTerm BeAnyOf(params int[] values)
        {
            // Several values are passed together; how they are combined is decided by the
            // toolkit's BeAnyOf.
            return new AnyOfSearchTerm(_int32Field.BeAnyOf(values));
        }
    }
}
