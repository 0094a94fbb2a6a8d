using System;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Opens an item picked on the new tab dashboard.
    /// </summary>
    public interface IDashboardNavigation
    {
        void Navigate(Guid navigationId);
    }
}
