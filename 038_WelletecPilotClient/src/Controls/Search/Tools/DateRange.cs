/*
 * Named relative date ranges for search tools. The implicit values follow declaration order, which
 * lists future ranges before Today.
 */
namespace Welletec.Pilot.Client.Controls.Search.Tools
{
    public enum DateRange
    {
        Tomorrow,
        NextWeek,
        NextMonth,
        Today,
        Yesterday,
        ThisWeek,
        PrevWeek,
        ThisMonth,
        PrevMonth,
        ThisYear,
        PrevYear,
        LongAgo,
        Future
    }
}
