/*
 * Exposes a list's ScrollViewer together with an event raised when it scrolls.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Controls
{
    interface IGenericListScroller
    {
        event ScrollChangedEventHandler ScrollChanged;

        ScrollViewer ScrollViewer { get; }
    }
}
