/*
 * Measures a slot as To minus From, so 09:00 to 17:30 gives 8:30. A day counts as working only if
 * any slot is positive, so null or empty lists do not count.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public static class WorkingHoursExtension
    {
        public static System.TimeSpan AsTimeSpan(this WorkingHours workingHours)
        {
            return workingHours.To.AsTimeSpan() - workingHours.From.AsTimeSpan();
        }

        public static bool IsWorkingDay(this IReadOnlyList<WorkingHours> workingHours)
        {
            return workingHours != null && workingHours.Any(x => x.AsTimeSpan().Ticks > 0);
        }
    }
}
