/*
 * Client wrapper around an SDK date-time field that supports only range and existence terms, with
 * no exact-value match. Both methods delegate to the wrapped field and wrap its result in a client
 * term type.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;

namespace Welletec.Pilot.Client.Search
{
    public class DateTimeField : IRangeField<DateTime>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.DateTimeField _field;

        internal DateTimeField(Welletec.Pilot.SDK.Search.Fields.DateTimeField field)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));

            _field = field;
        }

        public ISearchTerm BeInRange(DateTime from, DateTime to)
        {
            // The bounds pass unchanged to the SDK field; no time-zone conversion or order check
            // happens here.
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
