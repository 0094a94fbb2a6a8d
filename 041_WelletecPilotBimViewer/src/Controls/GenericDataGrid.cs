/*
 * A DataGrid that finds the scroll viewer in its template, exposes it through the ScrollViewer
 * property and re-raises that viewer's scroll events as its own ScrollChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Controls
{
    class GenericDataGrid : DataGrid, IGenericListScroller
    {
        public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register(nameof(ScrollViewer), typeof(ScrollViewer), typeof(GenericDataGrid), new PropertyMetadata(null));

        public event ScrollChangedEventHandler ScrollChanged;

        public ScrollViewer ScrollViewer
        {
            get => (ScrollViewer)GetValue(ScrollViewerProperty);
            set => SetValue(ScrollViewerProperty, value);
        }

        static GenericDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GenericDataGrid), new FrameworkPropertyMetadata(typeof(GenericDataGrid)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template part must be named DG_ScrollViewer. If the applied template lacks it,
            // ScrollViewer stays null and ScrollChanged is never raised.
            ScrollViewer = (Template.FindName("DG_ScrollViewer", this) as ScrollViewer);

            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollChanged += OnScrollChanged;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Forwards the event with this grid as sender rather than the inner scroll viewer.
            ScrollChanged?.Invoke(this, e);
        }
    }
}
