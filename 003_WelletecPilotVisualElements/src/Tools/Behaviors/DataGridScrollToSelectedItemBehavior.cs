/*
 * Keeps a DataGrid's single selected row in view: on each selection change with exactly one
 * selected item, layout is brought up to date and the grid scrolls to that item.
 */
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class DataGridScrollToSelectedItemBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += DataGridSelectionChanged;
        }

        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;

            if (dataGrid?.SelectedItems != null && dataGrid.SelectedItems.Count == 1 && dataGrid.SelectedItem != null)
            {
                // Updating layout first lets ScrollIntoView work from current row sizes and
                // positions.
                dataGrid.UpdateLayout();
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
            }
        }
    }
}
