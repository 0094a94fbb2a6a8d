/*
 * Offers date/time search conditions by passing each request to an SDK DateTimeField and wrapping
 * what comes back in a client-side term. A range query becomes a RangeSearchTerm, and a presence
 * query becomes an ExistsTerm built from the SDK field's name.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Поле даты/времени
    /// </summary>
    public class DateTimeField : IRangeField<DateTime>
    {
        private readonly SDK.Search.Fields.DateTimeField _field;

        /// <summary>
        /// The constructor is internal, so instances are made only within this assembly; a null SDK
        /// field throws at once.
        /// </summary>
        internal DateTimeField(SDK.Search.Fields.DateTimeField field)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
        }

        /// <summary>
        /// Попадает в диапазон
        /// </summary>
        /// <returns> Дата/время попадет в диапазон</returns>
        public CommonSearchTerm BeInRange(DateTime from, DateTime to)
        {
            // from and to are forwarded exactly as given.
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        /// <summary>
        /// Заполнено
        /// </summary>
        /// <returns> Дата/время присутствует в объекте</returns>
        public CommonSearchTerm Exists()
        {
            return new ExistsTerm(new SdkExistsTerm(_field.FieldName));
        }
    }
}
