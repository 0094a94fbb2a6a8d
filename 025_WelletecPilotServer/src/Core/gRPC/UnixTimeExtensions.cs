using System;

namespace Welletec.Pilot.Server.Core.gRPC
{
    public static class UnixTimeExtensions
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, the unit of the session scores in the cache store. A
        /// time of kind Unspecified is taken as UTC, as the sessions keep their times in UTC; a
        /// Local time is converted.
        /// </summary>
        public static long ToUnixTimeMilliseconds(this DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local
                ? dateTime.ToUniversalTime()
                : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        }
    }
}
