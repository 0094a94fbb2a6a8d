/*
 * Checks the weekday rules: a day counts as working only when at least one of its spans has a
 * positive length, and a day's hours are looked up by DayOfWeek.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Xunit;
using TimeOnly = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.TimeOnly;

namespace Welletec.Pilot.Tests
{
    public class WorkingDaysRulesTests
    {
        /// <summary>
        /// Only the end time takes minutes, so Hours(14, 18, 30) runs from 14:00 to 18:30, which
        /// AsTimeSpan gives as 4.5 hours.
        /// </summary>
        private static WorkingHours Hours(byte from, byte to, byte toMinute = 0)
            => new WorkingHours { From = new TimeOnly { Hour = from }, To = new TimeOnly { Hour = to, Minute = toMinute } };

        [Fact]
        public void A_day_works_only_when_some_span_is_positive_and_days_are_found_by_DayOfWeek()
        {
            var week = new Weekdays
            {
                Mon = new List<WorkingHours> { Hours(9, 13), Hours(14, 18, 30) },
                Sat = new List<WorkingHours> { Hours(17, 9) },
                Sun = new List<WorkingHours>()
            };

            Assert.True(week.GetWorkingHours(DayOfWeek.Monday).IsWorkingDay());
            Assert.Equal(TimeSpan.FromHours(4.5), week.GetWorkingHours(DayOfWeek.Monday)[1].AsTimeSpan());
            Assert.False(week.GetWorkingHours(DayOfWeek.Tuesday).IsWorkingDay());
            // Saturday's only span runs from 17 back to 9, a negative length, so it does not make
            // the day working. Tuesday is unset and Sunday is an empty list, and neither works.
            Assert.False(week.GetWorkingHours(DayOfWeek.Saturday).IsWorkingDay());
            Assert.False(week.GetWorkingHours(DayOfWeek.Sunday).IsWorkingDay());
        }
    }
}
