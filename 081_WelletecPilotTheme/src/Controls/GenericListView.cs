/*
 * A ListView that uses extended multi-selection by default, takes its ScrollViewer from its
 * template, and raises that viewer's scroll events again as its own ScrollChanged. Dependency
 * properties carry display settings the style can bind to: whether a selected-items counter is
 * shown and how visible it is, a progress visibility that starts collapsed, and the ScrollViewer
 * that was found. ClearSelectionCommand lets a template or view model clear the selection through
 * a command.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using IGenericListScroller = Welletec.Pilot.BimViewer.Controls.IGenericListScroller;

namespace Welletec.Pilot.Theme.Controls
{
    public class GenericListView : ListView, IGenericListScroller
    {
        public static readonly DependencyProperty ShowSelectedItemsCounterProperty =
            DependencyProperty.Register(
                "ShowSelectedItemsCounter",
                typeof(bool),
                typeof(GenericListView), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty SelectedItemsCounterVisibilityProperty =
            DependencyProperty.Register(
                "SelectedItemsCounterVisibility",
                typeof(Visibility),
                typeof(GenericListView), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register(
            "ScrollViewer",
            typeof(ScrollViewer),
            typeof(GenericListView), new PropertyMetadata(null));

        /// <summary>
        /// Registered under the name ProgressVisibility, which is the name that bindings and the
        /// CLR wrapper use, whatever the field is called.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityyProperty = DependencyProperty.Register(
            "ProgressVisibility",
            typeof(Visibility),
            typeof(GenericListView), new PropertyMetadata(Visibility.Collapsed));

        public event ScrollChangedEventHandler ScrollChanged;

        static GenericListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GenericListView),
                new FrameworkPropertyMetadata(typeof(GenericListView)));
        }

        public GenericListView()
        {
            SelectionMode = SelectionMode.Extended;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must name its viewer PART_ScrollViewer. With any other template the
            // ScrollViewer property becomes null and ScrollChanged is never raised.
            ScrollViewer = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollChanged += OnScrollChanged;
            }
        }

        public bool ShowSelectedItemsCounter
        {
            get { return (bool) GetValue(ShowSelectedItemsCounterProperty); }
            set { SetValue(ShowSelectedItemsCounterProperty, value); }
        }

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer) GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }

        public Visibility SelectedItemsCounterVisibility
        {
            get { return (Visibility) GetValue(SelectedItemsCounterVisibilityProperty); }
            set { SetValue(SelectedItemsCounterVisibilityProperty, value); }
        }

        public Visibility ProgressVisibility
        {
            get { return (Visibility) GetValue(ProgressVisibilityyProperty); }
            set { SetValue(ProgressVisibilityyProperty, value); }
        }

        public System.Windows.Input.ICommand ClearSelectionCommand
        {
            get
            {
                // Each get builds a new ActionCommand; its action ignores the parameter and calls
                // UnselectAll.
                return new ActionCommand(x => UnselectAll());
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The sender becomes the list itself while the event args pass through unchanged, so
            // subscribers see the list rather than the inner viewer.
            ScrollChanged?.Invoke(this, e);
        }
    }
}
