/*
 * Wraps the SDK DateTimeField so callers can query dates by range or by presence. It offers no
 * exact-match term, only BeInRange and Exists.
 */
using System;
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public class DateTimeField : IRangeField<DateTime>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.DateTimeField _field;

        /// <summary>
        /// Internal, so code outside the assembly gets instances from AttributeFields, FileFields
        /// and ObjectFields.
        /// </summary>
        internal DateTimeField(Welletec.Pilot.SDK.Search.Fields.DateTimeField field)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
        }

        public ISearchTerm BeInRange(DateTime from, DateTime to)
        {
            // Both bounds reach the SDK unchanged and in the order given.
            return new RangeSearchTerm(_field.BeInRange(from, to));
        }

        public ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
