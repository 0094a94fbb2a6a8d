using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле с текстом
    /// </summary>
    public class StringField : IField<string>, IContainsAllField<string>
    {
        /// <summary>
        /// Text field supporting equality, presence and contains-all, but not ranges.
        /// </summary>
        private readonly SDK.Search.Fields.StringField _stringField;

        public StringField(SDK.Search.Fields.StringField stringField)
        {
            // Rejects null at construction, so the search methods always have a field.
            if (stringField == null)
                throw new ArgumentNullException(nameof(stringField));
            _stringField = stringField;
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Текст в поле равен указанному</returns>
        public CommonSearchTerm Be(string value)
        {
            // Compares the whole field text to the given value.
            return new SimpleSearchTerm(_stringField.Be(value));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Текст присутствует в объекте</returns>
        public CommonSearchTerm Exists()
        {
            // True when the text field is present in the object.
            return new ExistsTerm(new SdkExistsTerm(_stringField.FieldName));
        }

        /// <summary>
        /// Содержит все значения
        /// </summary>
        /// <remarks>Все указанные значения должны присутствовать в тексте поля</remarks>
        /// <returns> Поле содержит все указанные значения</returns>
        public CommonSearchTerm ContainsAll(params string[] values)
        {
            // Wrapped as a grouping term because the toolkit returns several conditions that must
            // all hold.
            return new GroupingSearchTerm(_stringField.ContainsAll(values));
        }
    }
}
