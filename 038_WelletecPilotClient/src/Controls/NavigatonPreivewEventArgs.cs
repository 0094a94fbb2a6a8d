using System.ComponentModel;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Raised by an objects list before it leaves its current parent; a subscriber sets Cancel
    /// to keep the list where it is (e.g. a report with unsaved changes).
    /// </summary>
    public class NavigatonPreivewEventArgs : CancelEventArgs
    {
    }
}
