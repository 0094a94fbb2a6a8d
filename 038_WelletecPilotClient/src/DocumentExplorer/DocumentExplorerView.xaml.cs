using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.TasksNext.TasksListBase;

namespace Welletec.Pilot.Client.DocumentExplorer
{
    /// <summary>
    /// The documents tab: the object list beside the preview; the preview registers itself with
    /// the tab's DocumentExplorerViewModel through its ViewModel binding. Below the preview, the
    /// selected object's linked tabs.
    /// </summary>
    public partial class DocumentExplorerView : UserControl
    {
        public DocumentExplorerView()
        {
            InitializeComponent();
        }

        private void OnLinkedTasksSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (((FrameworkElement)sender).DataContext as NextTasksListViewModelBase)?.SetSelectedNodes(((ListBox)sender).SelectedItems);
        }
    }
}
