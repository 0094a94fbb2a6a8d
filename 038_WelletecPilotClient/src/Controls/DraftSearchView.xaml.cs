using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Shows a DraftSearchViewModel: the drawing surface whose lines are the search pattern, the
    /// search options and commands, and the found thumbnails.
    /// </summary>
    public partial class DraftSearchView : UserControl
    {
        private Point? _lineStart;

        public DraftSearchView()
        {
            InitializeComponent();
        }

        private void OnDrawingMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lineStart = e.GetPosition(drawingBorder);
            drawingBorder.CaptureMouse();
        }

        /// <summary>
        /// A press and a release at another point make one line of the pattern.
        /// </summary>
        private void OnDrawingMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            drawingBorder.ReleaseMouseCapture();
            var start = _lineStart;
            _lineStart = null;
            var viewModel = DataContext as DraftSearchViewModel;
            if (start == null || viewModel == null)
                return;

            var end = e.GetPosition(drawingBorder);
            if (end == start.Value)
                return;

            viewModel.Lines.Add(new LineItem { X1 = start.Value.X, Y1 = start.Value.Y, X2 = end.X, Y2 = end.Y });
        }

        private void OnThumbnailsMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as DraftSearchViewModel;
            if (viewModel != null && viewModel.NavigateToItemCommand.CanExecute(null))
                viewModel.NavigateToItemCommand.Execute(null);
        }
    }
}
