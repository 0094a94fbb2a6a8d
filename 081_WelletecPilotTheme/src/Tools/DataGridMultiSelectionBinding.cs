/*
 * Keeps a list control's multiple selection in step with bound properties in both directions.
 * Setting Enable to true subscribes to SelectionChanged on a DataGrid, ListView or
 * ISelectionChangedSource, and each change copies the control's SelectedItems into the
 * SelectedItems attached property. In the other direction, assigning ViewModelSelectedItems on an
 * enabled element replaces the control's selection with that list and scrolls its last item into
 * view. SelfTriggered is set around every write so the change one direction causes is not echoed
 * back by the other handler.
 */
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Tools
{
    public class DataGridMultiSelectionBinding
    {
        /// <summary>
        /// Receives the control's own SelectedItems collection on each selection change; it is
        /// typed as object so it can hold whatever collection each control exposes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(object), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(null));

        /// <summary>
        /// Input side: a list assigned here becomes the control's selection. Only assigning a
        /// different list instance runs the change callback; editing the items inside the same list
        /// does not.
        /// </summary>
        public static readonly DependencyProperty ViewModelSelectedItemsProperty =
            DependencyProperty.RegisterAttached("ViewModelSelectedItems", typeof(IList), typeof(DataGridMultiSelectionBinding),
                new PropertyMetadata(null, ViewModelSelectedItemsChanged));

        /// <summary>
        /// Turns syncing on or off; its callback adds or removes the SelectionChanged handler, and
        /// it must be true before ViewModelSelectedItems writes take effect.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(false, Enable));

        /// <summary>
        /// Reentrancy guard that is true while one of the handlers writes, so the other handlers
        /// return early.
        /// </summary>
        public static readonly DependencyProperty SelfTriggeredProperty =
            DependencyProperty.RegisterAttached("SelfTriggered", typeof(bool), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(false));

        public static void SetSelfTriggered(DependencyObject element, bool value)
        {
            element.SetValue(SelfTriggeredProperty, value);
        }

        public static bool GetSelfTriggered(DependencyObject element)
        {
            return (bool)element.GetValue(SelfTriggeredProperty);
        }

        public static void SetSelectedItems(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }

        public static object GetSelectedItems(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemsProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetViewModelSelectedItems(DependencyObject element, IList value)
        {
            element.SetValue(ViewModelSelectedItemsProperty, value);
        }

        public static IList GetViewModelSelectedItems(DependencyObject element)
        {
            return (IList)element.GetValue(ViewModelSelectedItemsProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks run in this order and only the first match gets a handler; setting false
            // removes the handler that true added, and elements of any other type are ignored.
            if (sender is DataGrid dataGrid)
            {
                if ((bool)e.NewValue)
                {
                    dataGrid.SelectionChanged += DataGridSelectionChanged;
                }
                else
                {
                    dataGrid.SelectionChanged -= DataGridSelectionChanged;
                }
            }
            else if (sender is ListView listBox)
            {
                if ((bool)e.NewValue)
                {
                    listBox.SelectionChanged += ListBoxSelectionChanged;
                }
                else
                {
                    listBox.SelectionChanged -= ListBoxSelectionChanged;
                }
            }
            else if (sender is ISelectionChangedSource changedSource)
            {
                if ((bool)e.NewValue)
                {
                    changedSource.SelectionChanged += SelectionChanged;
                }
                else
                {
                    changedSource.SelectionChanged -= SelectionChanged;
                }
            }
        }

        private static void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OriginalSource is used, so SelectionChanged events that bubble up from a nested
            // selector of another type, such as a ComboBox in a cell, fail the cast and are
            // ignored.
            var dataGrid = e.OriginalSource as DataGrid;
            var selfTriggered = dataGrid != null && (bool)dataGrid.GetValue(SelfTriggeredProperty);
            if (dataGrid == null || selfTriggered)
            {
                return;
            }
            // The flag goes up before the write so that a binding pushing this value back into
            // ViewModelSelectedItems returns early in ViewModelSelectedItemsChanged.
            dataGrid.SetValue(SelfTriggeredProperty, true);
            dataGrid.SetValue(SelectedItemsProperty, dataGrid.SelectedItems);
            dataGrid.SetValue(SelfTriggeredProperty, false);
        }

        private static void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same as DataGridSelectionChanged but for ListView; nested selectors of other types
            // are filtered out through OriginalSource.
            var listBox = e.OriginalSource as ListView;
            var selfTriggered = listBox != null && (bool)listBox.GetValue(SelfTriggeredProperty);
            if (listBox == null || selfTriggered)
            {
                return;
            }
            listBox.SetValue(SelfTriggeredProperty, true);
            listBox.SetValue(SelectedItemsProperty, listBox.SelectedItems);
            listBox.SetValue(SelfTriggeredProperty, false);
        }

        private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses sender instead of OriginalSource because the interface raises the event itself.
            // FrameworkElement is needed for the attached properties and ISelectionChangedSource
            // for SelectedItems, so both casts must succeed.
            var frameworkElement = sender as FrameworkElement;
            var selectable = sender as ISelectionChangedSource;
            var selfTriggered = frameworkElement != null && (bool)frameworkElement.GetValue(SelfTriggeredProperty);

            if (frameworkElement != null && selectable != null && !selfTriggered)
            {
                frameworkElement.SetValue(SelfTriggeredProperty, true);
                frameworkElement.SetValue(SelectedItemsProperty, selectable.SelectedItems);
                frameworkElement.SetValue(SelfTriggeredProperty, false);
            }
        }

        private static void ViewModelSelectedItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            // Enable must be true and no handler may be in the middle of a write; a sender that is
            // not a FrameworkElement gets enable false and returns here.
            var enable = frameworkElement != null && (bool)frameworkElement.GetValue(EnableProperty);
            var selfTriggered = frameworkElement != null && (bool)frameworkElement.GetValue(SelfTriggeredProperty);

            if (!enable || selfTriggered)
            {
                return;
            }

            // A null value, or one that is not an IList, leaves the current selection untouched.
            var newSelection = e.NewValue as IList;
            if (newSelection == null)
            {
                return;
            }

            // Raised before the selection changes, so the SelectionChanged events fired by the
            // edits below do not copy a partial selection back.
            frameworkElement.SetValue(SelfTriggeredProperty, true);

            var dataGrid = frameworkElement as DataGrid;
            if (dataGrid != null)
            {
                // Clear and each Add can raise SelectionChanged, and the guard above suppresses
                // all of them.
                dataGrid.SelectedItems.Clear();
                foreach (var item in newSelection)
                    dataGrid.SelectedItems.Add(item);
            }

            // ListBox also covers ListView. Its selection is replaced through the non-public
            // SetSelectedItems method found by reflection, and nothing happens if that method is
            // not found.
            var listBox = frameworkElement as ListBox;
            if (listBox != null)
            {
                var setSelectedItems = listBox.GetType().GetMethod("SetSelectedItems", BindingFlags.NonPublic | BindingFlags.Instance);
                setSelectedItems?.Invoke(listBox, new object[] { newSelection });
            }

            // The scroll to the list's last item is queued on the dispatcher, so it runs after
            // this callback returns; an empty list skips scrolling.
            if (newSelection.Count > 0)
            {
                dataGrid?.Dispatcher.BeginInvoke(new System.Action(() => dataGrid.ScrollIntoView(newSelection[newSelection.Count - 1])));
                listBox?.Dispatcher.BeginInvoke(new System.Action(() => listBox.ScrollIntoView(newSelection[newSelection.Count - 1])));
            }

            // Lowered synchronously, before the queued scrolls run.
            frameworkElement.SetValue(SelfTriggeredProperty, false);
        }
    }
}
