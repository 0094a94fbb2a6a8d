using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// A list that shows its ScrollViewer and tells when it scrolled, so the scroll behaviours can
    /// react at its ends.
    /// </summary>
    public interface IGenericListScroller
    {
        event ScrollChangedEventHandler ScrollChanged;

        ScrollViewer ScrollViewer { get; }
    }
}
