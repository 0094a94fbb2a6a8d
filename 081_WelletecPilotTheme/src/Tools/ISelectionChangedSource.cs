using System.Collections;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// A control that is no Selector itself but reports selection changes and its selected items,
    /// so the multi-selection binding can follow it.
    /// </summary>
    public interface ISelectionChangedSource
    {
        event SelectionChangedEventHandler SelectionChanged;

        IList SelectedItems { get; }
    }
}
