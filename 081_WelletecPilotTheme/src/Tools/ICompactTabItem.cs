using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// A tab shown in a compact tab strip: its icon and title, and a counter text that may be
    /// highlighted.
    /// </summary>
    public interface ICompactTabItem
    {
        string Title { get; }

        ImageSource Icon { get; }

        string CounterText { get; }

        bool IsCounterHighlighted { get; }
    }
}
