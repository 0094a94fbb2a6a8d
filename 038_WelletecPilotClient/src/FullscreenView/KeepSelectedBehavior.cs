/*
 * Attached to a ListBox, it remembers the last non-null selection. When the selection turns empty
 * while that item is still among the list's items, it selects that item again. A list that once
 * had a selection therefore stays selected.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Keeps the list's last selected item selected when a click clears the selection.
    /// </summary>
    public class KeepSelectedBehavior : Microsoft.Xaml.Behaviors.Behavior<ListBox>
    {
        private object _lastSelected;

        protected override void OnAttached()
        {
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject.SelectedItem != null)
                _lastSelected = AssociatedObject.SelectedItem;
            else if (_lastSelected != null && AssociatedObject.Items.Contains(_lastSelected))
                AssociatedObject.SelectedItem = _lastSelected;
        }
    }
}
