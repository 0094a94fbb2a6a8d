/*
 * Keeps a ListView's single selected item in view, like the DataGrid variant, but queues the
 * layout update and scroll with RunAsync at Background priority instead of doing them inside the
 * selection change.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class ListViewScrollToSelectedItemBehavior : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += ListViewSelectionChanged;
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;

            if (listView?.SelectedItems != null && listView.SelectedItems.Count == 1 && listView.SelectedItem != null)
            {
                listView.Dispatcher.RunAsync(() =>
                {
                    listView.UpdateLayout();
                    // SelectedItem is read when the queued work runs, so it scrolls to whatever is
                    // selected at that point.
                    listView.ScrollIntoView(listView.SelectedItem);
                }, DispatcherPriority.Background);
            }
        }
    }
}
