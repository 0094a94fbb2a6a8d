using System.Windows;

namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    /// <summary>
    /// The arguments of QueryMoveFocusEventHandler: a routed event asking whether the focus may
    /// move on.
    /// </summary>
    public class QueryMoveFocusEventArgs : RoutedEventArgs
    {
    }
}
