/*
 * Keeps a selector's multi-selection and a list held in attached properties in step, in both
 * directions. Setting Enable to true subscribes to the element's SelectionChanged, so each user
 * selection change copies the control's SelectedItems collection into the SelectedItems attached
 * property. Assigning ViewModelSelectedItems pushes that list back into the control's selection
 * and scrolls to its last item. The SelfTriggered flag, raised around every write, stops each
 * direction from re-triggering the other.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors {
    public class DataGridMultiSelectionBinding {
        /// <summary>
        /// Outbound value: holds the control's own SelectedItems collection object, written after
        /// each selection change while Enable is true.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(object), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(null));

        /// <summary>
        /// Inbound value: a new IList assigned here replaces the control's current selection, but
        /// only while Enable is true on a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty ViewModelSelectedItemsProperty =
            DependencyProperty.RegisterAttached("ViewModelSelectedItems", typeof(IList), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(null, ViewModelSelectedItemsChanged));

        /// <summary>
        /// The change callback subscribes or unsubscribes the selection handlers. It runs only when
        /// the value actually changes, so setting true twice does not subscribe twice.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(false, Enable));

        /// <summary>
        /// Per-element re-entrancy guard. It is true only while this class is writing selection
        /// state, and the handlers check it to skip their own echoes.
        /// </summary>
        public static readonly DependencyProperty SelfTriggeredProperty =
            DependencyProperty.RegisterAttached("SelfTriggered", typeof(bool), typeof(DataGridMultiSelectionBinding), new PropertyMetadata(false));
        
        public static void SetSelfTriggered(DependencyObject element, bool value) {
            element.SetValue(SelfTriggeredProperty, value);
        }

        public static bool GetSelfTriggered(DependencyObject element) {
            return (bool)element.GetValue(SelfTriggeredProperty);
        }

        public static void SetSelectedItems(DependencyObject obj, object value) {
            obj.SetValue(SelectedItemsProperty, value);
        }

        public static object GetSelectedItems(DependencyObject obj) {
            return obj.GetValue(SelectedItemsProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value) {
            obj.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject obj) {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetViewModelSelectedItems(DependencyObject element, IList value) {
            element.SetValue(ViewModelSelectedItemsProperty, value);
        }

        public static IList GetViewModelSelectedItems(DependencyObject element) {
            return (IList)element.GetValue(ViewModelSelectedItemsProperty);
        }

        /// <summary>
        /// Types are tested in order (DataGrid, ListView, ISelectionChangedSource), and each branch
        /// returns, so only the first match is wired. Any other element type is left untouched.
        /// </summary>
        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            if (sender is DataGrid dataGrid) {
                if ((bool)e.NewValue) {
                    dataGrid.SelectionChanged += DataGridSelectionChanged;
                }
                else {
                    dataGrid.SelectionChanged -= DataGridSelectionChanged;
                }
                return;
            }

            if (sender is ListView listView) {
                if ((bool)e.NewValue) {
                    listView.SelectionChanged += ListBoxSelectionChanged;
                }
                else {
                    listView.SelectionChanged -= ListBoxSelectionChanged;
                }
                return;
            }

            if (sender is ISelectionChangedSource selectionChangedSource) {
                if ((bool)e.NewValue) {
                    selectionChangedSource.SelectionChanged += SelectionChanged;
                }
                else {
                    selectionChangedSource.SelectionChanged -= SelectionChanged;
                }
            }
        }

        private static void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Uses OriginalSource rather than sender, so SelectionChanged events bubbling up from
            // nested selectors, such as a ComboBox inside a cell, are ignored.
            var dataGrid = e.OriginalSource as DataGrid;
            var selfTriggered = dataGrid != null && (bool)dataGrid.GetValue(SelfTriggeredProperty);
            if (dataGrid == null || selfTriggered) return;

            // Raising the guard first makes a view-model reaction to the SelectedItems write
            // return early in ViewModelSelectedItemsChanged.
            dataGrid.SetValue(SelfTriggeredProperty, true);
            dataGrid.SetValue(SelectedItemsProperty, dataGrid.SelectedItems);
            dataGrid.SetValue(SelfTriggeredProperty, false);
        }

        private static void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            var listBox = e.OriginalSource as ListView;
            var selfTriggered = listBox != null && (bool)listBox.GetValue(SelfTriggeredProperty);
            if (listBox == null || selfTriggered) return;

            listBox.SetValue(SelfTriggeredProperty, true);
            listBox.SetValue(SelectedItemsProperty, listBox.SelectedItems);
            listBox.SetValue(SelfTriggeredProperty, false);
        }

        /// <summary>
        /// Handles the ISelectionChangedSource case. It acts only when the sender is both a
        /// FrameworkElement, which can hold the attached properties, and the interface, which
        /// supplies SelectedItems.
        /// </summary>
        private static void SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var uiElement = sender as FrameworkElement;
            var selectedNotifier = sender as ISelectionChangedSource;
            var selfTriggered = uiElement != null && (bool)uiElement.GetValue(SelfTriggeredProperty);
            if (uiElement != null && selectedNotifier != null && !selfTriggered) {
                uiElement.SetValue(SelfTriggeredProperty, true);
                uiElement.SetValue(SelectedItemsProperty, selectedNotifier.SelectedItems);
                uiElement.SetValue(SelfTriggeredProperty, false);
            }
        }

        private static void ViewModelSelectedItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            var frameworkElement = sender as FrameworkElement;
            var enable = frameworkElement != null && (bool)frameworkElement.GetValue(EnableProperty);
            var selfTriggered = frameworkElement != null && (bool)frameworkElement.GetValue(SelfTriggeredProperty);
            if (!enable || selfTriggered) {
                return;
            }
            // A null or non-list value returns here and leaves the current selection unchanged,
            // whereas an empty list clears it.
            if (!(e.NewValue is IList newSelection)) {
                return;
            }

            // Set before Clear and Add, so the SelectionChanged events those calls raise are
            // skipped by the handlers instead of writing a half-built selection back out.
            frameworkElement.SetValue(SelfTriggeredProperty, true);
            var grid = frameworkElement as DataGrid;
            if (grid != null) {
                grid.SelectedItems.Clear();
                foreach (var item in newSelection) {
                    grid.SelectedItems.Add(item);
                }
            }
            // A DataGrid is not a ListBox while a ListView is, so for any element at most one of
            // the two copy blocks runs.
            var listBox = frameworkElement as ListBox;
            if (listBox != null) {
                listBox.SelectedItems.Clear();
                foreach (var item in newSelection) {
                    listBox.SelectedItems.Add(item);
                }
            }
            // The scroll targets the last list item; for example, with three items it scrolls to
            // newSelection[2]. It runs through the dispatcher's RunAsync and is skipped for an
            // empty list.
            if (newSelection.Count > 0) {
                grid?.Dispatcher.RunAsync(()=> grid.ScrollIntoView(newSelection[newSelection.Count - 1]));
                listBox?.Dispatcher.RunAsync(() => listBox.ScrollIntoView(newSelection[newSelection.Count - 1]));
            }

            frameworkElement.SetValue(SelfTriggeredProperty, false);
        }
    }
}
