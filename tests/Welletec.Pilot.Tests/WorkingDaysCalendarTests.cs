/*
 * Checks the schedule serializer's round trip of a work calendar. A local start time written with
 * the UTC flag must come back equal in local time, and the people list and per-day hours must
 * survive the trip. Weekdays that were never set stay null, empty or null lists are left out of
 * the JSON, and an empty string is refused with ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer;
using Xunit;
using TimeOnly = Welletec.Pilot.SDK.Common.WorkingDaysCalendar.TimeOnly;

namespace Welletec.Pilot.Tests
{
    public class WorkingDaysCalendarTests
    {
        [Fact]
        public void Calendar_is_stored_in_utc_and_read_back_in_local_time()
        {
            var from = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Local);
            var calendar = new WorkCalendar
            {
                People = new List<int> { 7 },
                FromDate = from,
                Weekdays = new Weekdays { Mon = new List<WorkingHours> { new WorkingHours { From = new TimeOnly { Hour = 9 }, To = new TimeOnly { Hour = 18 } } } }
            };

            var json = ScheduleSerializer.Serialize(calendar, true);
            var read = ScheduleSerializer.Deserialize<WorkCalendar>(json, true);

            // DateTime equality compares ticks and ignores Kind, so this holds only if the stored
            // UTC value is turned back into the same local clock time, 09:00 here.
            Assert.Equal(from, read.FromDate);
            Assert.Equal(new List<int> { 7 }, read.People);
            // Index 0 reads Monday's list, the only day set, so its first span ends at hour 18.
            Assert.Equal(18, read.Weekdays[0][0].To.Hour);
            Assert.Null(read.Weekdays.Tue);
        }

        [Fact]
        public void Empty_and_null_lists_are_left_out_of_the_json()
        {
            var json = ScheduleSerializer.Serialize(new WorkCalendarException { People = new List<int>(), WorkingHours = null }, false);

            Assert.DoesNotContain("people", json);
            Assert.DoesNotContain("workingHours", json);
        }

        [Fact]
        public void Empty_json_is_refused()
        {
            Assert.Throws<ArgumentNullException>(() => ScheduleSerializer.Deserialize<WorkCalendar>("", false));
        }
    }
}
