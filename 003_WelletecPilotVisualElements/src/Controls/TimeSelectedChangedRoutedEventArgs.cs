using System.Windows;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// The arguments of TimeSelectedChangedEventHandler: a routed event raised when the selected
    /// time changes.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
    }
}
