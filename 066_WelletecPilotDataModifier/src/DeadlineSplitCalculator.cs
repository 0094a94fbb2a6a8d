using System;

namespace Welletec.Pilot.DataModifier
{
    public static class DeadlineSplitCalculator
    {
        public static DateTime GetNewDeadlineFromNow(this DeadlineSplit deadlineSplit)
        {
            return GetNewDeadlineFrom(deadlineSplit, DateTime.UtcNow);
        }

        public static DateTime GetNewDeadlineFrom(this DeadlineSplit deadlineSplit, DateTime utcNow)
        {
            try
            {
                // The offset is applied to the UTC date, so input of any kind is converted to UTC
                // first.
                utcNow = utcNow.ToUniversalTime();
                var newDeadlineWithZeroTime = utcNow.Date;
                var newDeadlineWithTimeZone = utcNow.Add(deadlineSplit.TimeZoneSplit);

                // difference between utcNow and timeZoneDateAndTime
                var dif = newDeadlineWithTimeZone.Date - utcNow.Date;

                // we should check user time zone, because it can move utcNow 1 day forward or backward, so we get wrong deadline after adding a day
                return newDeadlineWithZeroTime.Add(deadlineSplit.Split).AddDays(dif.Days);
            }
            catch
            {
                // Any overflow while adding yields the maximum date, so the deadline is treated as
                // never reached.
                return DateTime.MaxValue;
            }
        }
    }
}
