// ReSharper disable InconsistentNaming

namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    /// <summary>
    /// Selects the date and time display format a control uses. Custom is the only value not named
    /// after a fixed pattern.
    /// </summary>
    public enum DateTimeFormat
    {
        Custom,
        FullDateTime,
        LongDate,
        LongTime,
        MonthDay,
        RFC1123,
        ShortDate,
        ShortTime,
        SortableDateTime,
        UniversalSortableDateTime,
        YearMonth
    }
}
