/*
 * Identifies which component of a date and time a piece of text stands for, with Other for
 * anything else.
 */
using System;

namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    public enum DateTimePart
    {
        Day,
        DayName,
        AmPmDesignator,
        Millisecond,
        Hour12,
        Hour24,
        Minute,
        Month,
        MonthName,
        Other,
        Period,
        TimeZone,
        Second,
        Year
    }
}
