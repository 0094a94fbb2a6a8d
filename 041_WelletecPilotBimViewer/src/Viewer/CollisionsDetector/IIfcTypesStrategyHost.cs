/*
 * Autocomplete strategy host that also exposes a settable caret position and the current selection
 * length of its text input.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    interface IIfcTypesStrategyHost: IAutocompleteStrategyHost
    {
        int CaretIndex { get; set; }
        int SelectionLength { get; }
    }
}
