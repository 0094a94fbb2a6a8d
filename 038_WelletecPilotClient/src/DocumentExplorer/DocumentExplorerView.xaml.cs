using System.Windows.Controls;

namespace Welletec.Pilot.Client.DocumentExplorer
{
    /// <summary>
    /// The documents tab: the object list beside the preview; the preview registers itself with
    /// the tab's DocumentExplorerViewModel through its ViewModel binding.
    /// </summary>
    public partial class DocumentExplorerView : UserControl
    {
        public DocumentExplorerView()
        {
            InitializeComponent();
        }
    }
}
