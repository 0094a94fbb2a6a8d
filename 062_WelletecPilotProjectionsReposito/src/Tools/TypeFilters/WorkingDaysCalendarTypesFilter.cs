/*
 * Matches the calendar types that CalendarUtils finds in the repository metadata, and recomputes
 * that name list whenever metadata notifications arrive.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Tools.TypeFilters
{
    internal class WorkingDaysCalendarTypesFilter : TypeFilterBase
    {
        private IEnumerable<string> _calendarTypeNames;
        public WorkingDaysCalendarTypesFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
            // Needs the context's repository at construction; the names stay fixed here until the
            // next Notify.
            _calendarTypeNames = CalendarUtils.GetCalendarTypes(context.GetRepository().GetMetadata().Types).GetAllTypes();
        }

        public override IEnumerable<string> TypeNames => _calendarTypeNames;

        public override void Notify(IEnumerable<INMetadata> e)
        {
            // The base call drops the cached ids first, so the next Matches rebuilds them from the
            // names set below.
            base.Notify(e);
            _calendarTypeNames = CalendarUtils.GetCalendarTypes(_context.GetRepository().GetMetadata().Types).GetAllTypes();
        }
    }
}
