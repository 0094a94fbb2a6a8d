using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The working-days calendar types by the names CalendarUtils.GetCalendarTypes lists: the work
    /// schedule type and the "calendar_exception_..." types.
    /// </summary>
    public static class CalendarTypeExtensions
    {
        private const string WORK_SCHEDULE_TYPE_NAME = "calendar_work_schedule_9E24";
        private const string EXCEPTION_TYPE_PREFIX = "calendar_exception_";

        public static bool IsCalendarWorkSchedule(this INType type)
        {
            return type?.Name == WORK_SCHEDULE_TYPE_NAME;
        }

        public static bool IsCalendarException(this INType type)
        {
            return type?.Name != null && type.Name.StartsWith(EXCEPTION_TYPE_PREFIX, StringComparison.Ordinal);
        }
    }
}
