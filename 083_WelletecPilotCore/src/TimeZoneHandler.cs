/*
 * Converts wall-clock times between a named tzdb zone and the machine's zone using NodaTime. An
 * empty or unknown zone id leaves the value unchanged, or yields null from GetOffset. AtLeniently
 * resolves skipped or repeated local times without throwing.
 */
using System;
using NodaTime;

namespace Welletec.Pilot.Core
{
    public class TimeZoneHandler
    {
        public static DateTime ShiftToTimeZone(DateTime localTime, string timezoneId)
        {
            if (string.IsNullOrEmpty(timezoneId))
                return localTime;

            DateTimeZone zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timezoneId);
            // Reads the wall clock of localTime as a time in the zone, whatever its Kind, then
            // converts it through UTC to the machine's local time.
            return zone == null ? localTime : zone.AtLeniently(LocalDateTime.FromDateTime(localTime)).ToDateTimeUtc().ToLocalTime();
        }

        public static DateTime ShiftFromTimeZone(DateTime localTime, string timezoneId)
        {
            if (string.IsNullOrEmpty(timezoneId))
                return localTime;

            var zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timezoneId);
            if (zone == null)
                return localTime;

            var zonedTime = zone.AtLeniently(LocalDateTime.FromDateTime(localTime));

            var date = localTime.ToUniversalTime();
            // Example: with an offset of +02:00, a Local time of 10:00 on a UTC machine gives
            // 12:00. The result keeps the Utc Kind set by ToUniversalTime.
            return date.AddTicks(zonedTime.Offset.Ticks);
        }

        public static Offset? GetOffset(string timezoneId)
        {
            if (!string.IsNullOrEmpty(timezoneId))
            {
                var zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timezoneId);
                if (zone != null)
                {
                    return zone.AtLeniently(LocalDateTime.FromDateTime(DateTime.Now)).Offset;
                }
            }

            return default(Offset?);
        }
    }
}
