// Stand-in for Tmds.Fuse's timespec helpers (Tmds.Fuse is served by no registry): converting
// between DateTime and struct timespec (seconds and nanoseconds since the Unix epoch, UTC), and
// the utimensat(2) markers UTIME_NOW and UTIME_OMIT that utimens hands on.
using System;
using Tmds.Linux;

namespace Tmds.Fuse
{
    public static class TimespecExtensions
    {
        private const long NanosecondsPerTick = 100;

        public static timespec ToTimespec(this DateTime dateTime)
        {
            var ticks = dateTime.ToUniversalTime().Ticks - DateTime.UnixEpoch.Ticks;
            var seconds = Math.DivRem(ticks, TimeSpan.TicksPerSecond, out var remainder);
            if (remainder < 0)
            {
                seconds--;
                remainder += TimeSpan.TicksPerSecond;
            }
            return new timespec { tv_sec = seconds, tv_nsec = (long_t)(remainder * NanosecondsPerTick) };
        }

        public static DateTime ToDateTime(this timespec timespec)
        {
            return DateTime.UnixEpoch.AddTicks((long)timespec.tv_sec * TimeSpan.TicksPerSecond + (long)timespec.tv_nsec / NanosecondsPerTick);
        }

        public static bool IsNow(this timespec timespec) => (long)timespec.tv_nsec == LibC.UTIME_NOW;

        public static bool IsOmit(this timespec timespec) => (long)timespec.tv_nsec == LibC.UTIME_OMIT;
    }
}
