using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле с Guid
    /// </summary>
    public class GuidField : IField<Guid>, IAnyOfField<Guid>
    {
        /// <summary>
        /// Guid fields support equality, any-of and presence, but not ranges.
        /// </summary>
        private readonly SDK.Search.Fields.GuidField _guidField;

        internal GuidField(SDK.Search.Fields.GuidField guidField)
        {
            // Rejects null at construction, so the search methods always have a field.
            if (guidField == null)
                throw new ArgumentNullException(nameof(guidField));
            _guidField = guidField;
        }

        /// <summary>
        /// Равно
        /// </summary>
        /// <returns> Guid в поле равен указанному Guid</returns>
        public CommonSearchTerm Be(Guid value)
        {
            // Matches only objects whose Guid equals the given value exactly.
            return new SimpleSearchTerm(_guidField.Be(value));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <remarks>Guid присутствует в объекте</remarks>
        public CommonSearchTerm Exists()
        {
            // True for any object that has this Guid field filled in.
            return new ExistsTerm(new SdkExistsTerm(_guidField.FieldName));
        }

        /// <summary>
        /// Равно заданным значениям 
        /// </summary>
        /// <remarks>При указании нескольких значений происходит поиск в диапазоне, где первое значение меньшее, а последнее - большее</remarks>
        /// <returns> Guid указанный в поле будет равно одному из значений отмеченных в фильтре</returns>
        public CommonSearchTerm BeAnyOf(params Guid[] values)
        {
            // The values go to the toolkit as given; duplicates and empty input are not filtered
            // here.
            return new AnyOfSearchTerm(_guidField.BeAnyOf(values));
        }
    }
}
