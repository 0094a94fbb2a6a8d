/*
 * Data model for schedules as stored in JSON. A shared Schedule base holds the org units and
 * people it applies to and an optional date range. WorkCalendar adds a weekly pattern of
 * working-hour slots per day, and WorkCalendarException has one flat list of slots instead.
 * JsonProperty attributes fix the camel-case keys that ScheduleSerializer reads and writes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar
{
    public class WorkCalendar : Schedule
    {
        [JsonProperty(PropertyName = "weekdays")]
        public Weekdays Weekdays { get; set; }
    }

    public class WorkCalendarException : Schedule
    {
        [JsonProperty(PropertyName = "workingHours")]
        public List<WorkingHours> WorkingHours { get; set; }
    }

    /// <summary>
    /// FromDate and ToDate are nullable, and the serializer's null handling omits them from JSON
    /// when unset.
    /// </summary>
    public class Schedule
    {
        [JsonProperty(PropertyName = "orgUnits")]
        public List<int> OrgUnits { get; set; }

        [JsonProperty(PropertyName = "people")]
        public List<int> People { get; set; }

        [JsonProperty(PropertyName = "fromDate")]
        public DateTime? FromDate { get; set; }

        [JsonProperty(PropertyName = "toDate")]
        public DateTime? ToDate { get; set; }
    }

    public class Weekdays
    {
        [JsonProperty(PropertyName = "mon")]
        public List<WorkingHours> Mon { get; set; }

        [JsonProperty(PropertyName = "tue")]
        public List<WorkingHours> Tue { get; set; }

        [JsonProperty(PropertyName = "wed")]
        public List<WorkingHours> Wed { get; set; }

        [JsonProperty(PropertyName = "thur")]
        public List<WorkingHours> Thur { get; set; }

        [JsonProperty(PropertyName = "fri")]
        public List<WorkingHours> Fri { get; set; }

        [JsonProperty(PropertyName = "sat")]
        public List<WorkingHours> Sat { get; set; }

        [JsonProperty(PropertyName = "sun")]
        public List<WorkingHours> Sun { get; set; }

        /// <summary>
        /// The index runs from Monday = 0 to Sunday = 6, which differs from DayOfWeek; for example,
        /// (int)DayOfWeek.Sunday is 0 and would select Mon here, so use GetWorkingHours when
        /// starting from a DayOfWeek.
        /// </summary>
        public List<WorkingHours> this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0:
                        return this.Mon;
                    case 1:
                        return this.Tue;
                    case 2:
                        return this.Wed;
                    case 3:
                        return this.Thur;
                    case 4:
                        return this.Fri;
                    case 5:
                        return this.Sat;
                    case 6:
                        return this.Sun;
                    default:
                        // Any index outside 0–6 throws instead of returning null, unlike
                        // GetWorkingHours.
                        throw new System.ArgumentException(string.Format("{0} is not a valid working day index", i));
                }
            }
            set
            {
                switch (i)
                {
                    case 0:
                        this.Mon = value;
                        break;
                    case 1:
                        this.Tue = value;
                        break;
                    case 2:
                        this.Wed = value;
                        break;
                    case 3:
                        this.Thur = value;
                        break;
                    case 4:
                        this.Fri = value;
                        break;
                    case 5:
                        this.Sat = value;
                        break;
                    case 6:
                        this.Sun = value;
                        break;
                    default:
                        throw new System.ArgumentException(string.Format("{0} is not a valid working day index", i));
                }
            }
        }
    }

    /// <summary>
    /// One slot of a day; its length is To minus From, so a To earlier than From gives a negative
    /// span that IsWorkingDay does not count.
    /// </summary>
    public class WorkingHours
    {
        [JsonProperty(PropertyName = "from")]
        public TimeOnly From { get; set; }

        [JsonProperty(PropertyName = "to")]
        public TimeOnly To { get; set; }
    }

    /// <summary>
    /// Minute-precision time of day stored as two bytes; nothing here checks that Hour is below 24
    /// or Minute below 60.
    /// </summary>
    public struct TimeOnly
    {
        [JsonProperty(PropertyName = "hour")]
        public byte Hour { get; set; }

        [JsonProperty(PropertyName = "minute")]
        public byte Minute { get; set; }
    }
}
