using System;

namespace Welletec.Pilot.Core.WorkFlow
{
    public static class DeadlineSplitCalculator
    {
        public static DateTime GetNewDeadlineFromNow(this DeadlineSplit deadlineSplit)
        {
            return GetNewDeadlineFrom(deadlineSplit, DateTime.UtcNow);
        }
        
        /// <summary>
        /// Keeps the time of day from Split but shifts the date when the local date differs from
        /// the UTC date.
        /// </summary>
        public static DateTime GetNewDeadlineFrom(this DeadlineSplit deadlineSplit, DateTime utcNow)
        {
            utcNow = utcNow.ToUniversalTime();
            var utcNowDate = utcNow.Date;

            // local time uses time zone offset
            var nowWithTimeZoneOffset = utcNow.Add(deadlineSplit.TimeZoneSplit);

            // determine day difference between UTC now and local time now using time zone offset
            var daysDiff = (nowWithTimeZoneOffset.Date - utcNow.Date);

            // For 23:00 UTC with a +03:00 zone and Split 18:00, the local date is one day ahead,
            // so the deadline is 18:00 UTC the next day.
            return utcNowDate.Add(deadlineSplit.Split).AddDays(daysDiff.Days);
        }
    }
}
