/*
 * Thirteen named date windows for remark search. The order is not chronological: Future comes
 * after LongAgo, and Today comes after NextMonth.
 */
namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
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
        Future,
    }
}
