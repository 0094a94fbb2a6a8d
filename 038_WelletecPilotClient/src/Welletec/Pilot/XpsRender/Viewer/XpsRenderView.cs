using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// The view XpsViewerFactory hands out with a render model: it shows the model's document viewer.
    /// </summary>
    public class XpsRenderView : UserControl
    {
        private XpsRenderViewModel _viewModel;

        public XpsRenderViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
                Content = value?.DocumentViewer;
            }
        }
    }
}
