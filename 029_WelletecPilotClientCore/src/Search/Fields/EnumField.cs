using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле enum
    /// </summary>
    public abstract class EnumField<T> : IField<T>, IAnyOfField<T>
    {
        /// <summary>
        /// Subclasses hand the same toolkit field to this base and keep their own typed reference.
        /// </summary>
        private readonly SDK.Search.Fields.EnumField<T> _enumField;

        /// <summary>
        /// Each storage width gives its own prefixed form of a value.
        /// </summary>
        protected abstract string WithPrefix(T value);

        internal EnumField(SDK.Search.Fields.EnumField<T> enumField)
        {
            // Checked in the base, so both enum subclasses get the null check.
            if (enumField == null)
                throw new ArgumentNullException(nameof(enumField));
            _enumField = enumField;
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Значение в поле равно указанному </returns>
        public CommonSearchTerm Be(T value)
        {
            // Equality is built by the toolkit from the enum value itself.
            return new SimpleSearchTerm(_enumField.Be(value));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Поле заполнено </returns>
        public CommonSearchTerm Exists()
        {
            return new ExistsTerm(new SdkExistsTerm(_enumField.FieldName));
        }

        /// <summary>
        /// Равно заданным значениям 
        /// </summary>
        /// <remarks>При указании нескольких значений происходит поиск в диапазоне, где первое значение меньшее, а последнее - большее</remarks>
        /// <returns> Значение указанное в поле будет равно одному из значений отмеченных в фильтре</returns>
        public CommonSearchTerm BeAnyOf(params T[] values)
        {
            // Builds a term matching any of the given enum values; an empty array is not rejected
            // here.
            return new AnyOfSearchTerm(_enumField.BeAnyOf(values));
        }
    }
}
