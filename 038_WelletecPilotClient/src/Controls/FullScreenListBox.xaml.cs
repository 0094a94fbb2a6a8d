/*
 * Code-behind for a list box that works with the ObjectsListViewModel found in its DataContext. A
 * left double click on an item navigates straight to that item's node when the view model allows
 * it. Each selection change pushes the selected items to the view model. It then moves keyboard
 * focus to the single selected item's container unless focus is already inside the list. The
 * SelectionChanged handler is attached on Loaded and detached on Unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Логика взаимодействия для FullScreenListBox.xaml
    /// </summary>
    public partial class FullScreenListBox
    {
        public FullScreenListBox()
        {
            InitializeComponent();
        }

        public ObjectsListViewModel ViewModel
        {
            get { return DataContext as ObjectsListViewModel; }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a double click continues, and it is ignored while the right button is also
            // held.
            if (e.ClickCount != 2 || e.RightButton == MouseButtonState.Pressed)
                return;

            var container = e.OriginalSource as FrameworkElement;
            var node = container?.DataContext as NodeViewModel;
            if (node == null)
                return;

            if (ViewModel.CanNavigateToItem(node))
                ViewModel.NavigateToItem(node, null, NavigationType.NavigateDirectly);            
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            lb.SelectionChanged += OnSelectionChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            lb.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
            Dispatcher.RunAsync(() =>
            {
                // This check is deferred at Background priority. It stops when nothing or several
                // items are selected, or when keyboard focus is already in the list, so keyboard
                // navigation is left alone.
                if (lb.SelectedIndex == -1 || lb.SelectedItems.Count > 1 || lb.IsKeyboardFocusWithin)
                    return;

                // The container can be null when the item has not been generated, for example
                // under virtualization. That case is skipped.
                var selectedListBoxItem = (FrameworkElement) lb.ItemContainerGenerator.ContainerFromIndex(lb.SelectedIndex);
                if (selectedListBoxItem != null && !selectedListBoxItem.IsFocused)
                {
                    Dispatcher.RunAsync(() =>
                    {
                        selectedListBoxItem.Focus();
                    }, DispatcherPriority.Normal);
                }
            }, DispatcherPriority.Background);
        }

        public void UpdateSelection()
        {
            // An empty selection is never passed on, so this method leaves the view model's
            // selected nodes unchanged in that case.
            if (lb.SelectedItems.Count > 0)
            {
                ViewModel?.SetSelectedNodes(lb.SelectedItems);
            }
        }
    }
}
