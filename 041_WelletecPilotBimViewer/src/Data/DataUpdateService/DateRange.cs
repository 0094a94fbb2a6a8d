/*
 * An inclusive date interval, with both endpoints counted as inside it.
 */
using System;
using Welletec.Pilot.BimViewer.Data.BimModelSource;

namespace Welletec.Pilot.BimViewer.Data.DataUpdateService
{
    public class DateRange : IRange<DateTime>
    {
        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public bool Includes(DateTime value)
        {
            return (Start <= value) && (value <= End);
        }

        public bool LessThan(DateTime value)
        {
            // Also true when End equals the value, so a range ending exactly at the value counts
            // as earlier.
            return End <= value;
        }

        public bool Includes(IRange<DateTime> range)
        {
            // Containment compares endpoints only, inclusively: a range equal to this one is
            // included.
            return (Start <= range.Start) && (range.End <= End);
        }
    }
}
