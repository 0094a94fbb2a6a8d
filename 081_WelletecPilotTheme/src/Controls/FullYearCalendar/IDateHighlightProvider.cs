using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Theme.Controls.FullYearCalendar
{
    /// <summary>
    /// Tells the full-year calendar which of its days are shown highlighted.
    /// </summary>
    public interface IDateHighlightProvider
    {
        Task<bool> IsHighlightedAsync(DateTime date);
    }
}
