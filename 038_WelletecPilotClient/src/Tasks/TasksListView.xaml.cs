/*
 * Wraps an inner list control, `tasksListView`, and re-raises its selection changes through this
 * view's own `SelectionChanged` event so that `ISelectionChangedSource` consumers can listen to
 * the view itself. The forwarding handler is attached when the view loads, not in the constructor.
 * `SelectedItems` reads straight from the inner list. `ContextMenuDirector` is a dependency
 * property that defaults to null, so it can be set by binding.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Client.Converters;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Interaction logic for TasksListView.xaml
    /// </summary>
    public partial class TasksListView : ISelectionChangedSource
    {
        public event SelectionChangedEventHandler SelectionChanged;

        public static readonly DependencyProperty ContextMenuDirectorProperty = DependencyProperty.Register(
            "ContextMenuDirector", typeof(IContextMenuDirector), typeof(TasksListView), new PropertyMetadata(null));

        public IContextMenuDirector ContextMenuDirector
        {
            get
            {
                return (IContextMenuDirector)GetValue(ContextMenuDirectorProperty);
            }
            set { SetValue(ContextMenuDirectorProperty, value); }
        }

        public bool FocusOnceLoaded { get; set; }

        public TasksListView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
           // Loaded can fire again after the view is reattached, so the handler is removed
           // first to keep it attached only once.
           tasksListView.SelectionChanged -= TasksListViewSelectionChanged;
           tasksListView.SelectionChanged += TasksListViewSelectionChanged;
        }

        private void TasksListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-raises the event with this view as sender and the inner list's event arguments
            // unchanged; if nobody has subscribed, the null-conditional call does nothing.
            SelectionChanged?.Invoke(this, e);
        }

        public IList SelectedItems
        {
            // Returns the inner list's own `SelectedItems` instance rather than a snapshot, so it
            // always reflects the current selection.
            get { return tasksListView.SelectedItems; }
        }
    }
}
