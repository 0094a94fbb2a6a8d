/*
 * Turns WorkCalendar and WorkCalendarException schedules into indented JSON and back with
 * Newtonsoft.Json. It can shift FromDate and ToDate to UTC before writing and to local time after
 * reading. Both directions share one settings object, so null properties are left out of the
 * output.
 */
using System;
using Newtonsoft.Json;

namespace Welletec.Pilot.SDK.Common.WorkingDaysCalendar.Serializer
{
    public static class ScheduleSerializer
    {
        private static readonly JsonSerializerSettings Setting = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            ContractResolver = new IgnoreEmptyCollectionsResolver(),
        };

        public static string Serialize(object schedule, bool convertToUtc)
        {
            // The conversion writes back into the passed object, so the caller's schedule keeps
            // UTC dates after the call; objects of other types are serialized unchanged.
            if (convertToUtc)
            {
                if (schedule is WorkCalendar calendar)
                    ConvertTimeToUtc(calendar);

                if (schedule is WorkCalendarException exception)
                    ConvertTimeToUtc(exception);
            }

            return JsonConvert.SerializeObject(schedule, Setting);
        }

        public static T Deserialize<T>(string json, bool convertToLocalTime)
        {
            // Empty text is rejected with the same exception as null, before Newtonsoft is called.
            if (string.IsNullOrEmpty(json))
                throw new ArgumentNullException(nameof(json));

            var schedule = JsonConvert.DeserializeObject<T>(json, Setting);
            if (convertToLocalTime)
            {
                if (schedule is WorkCalendar calendar)
                    ConvertTimeToLocal(calendar);

                if (schedule is WorkCalendarException exception)
                    ConvertTimeToLocal(exception);
            }

            return schedule;
        }

        private static void ConvertTimeToLocal(Schedule value)
        {
            // Null dates are skipped; for example, an open-ended schedule with only FromDate set
            // keeps ToDate null.
            if (value.FromDate.HasValue)
                value.FromDate = value.FromDate.Value.ToLocalTime();
            if (value.ToDate.HasValue)
                value.ToDate = value.ToDate.Value.ToLocalTime();
        }

        private static void ConvertTimeToUtc(Schedule value)
        {
            if (value.FromDate.HasValue)
                value.FromDate = value.FromDate.Value.ToUniversalTime();
            if (value.ToDate.HasValue)
                value.ToDate = value.ToDate.Value.ToUniversalTime();
        }
    }
}
