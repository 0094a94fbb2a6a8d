/*
 * Code-behind for the bookmark tree: its DataContext is the BookmarkViewModel, and both the
 * selection-changed and node-clicked events copy the selected nodes into it.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VisualElements.Controls;
using System.Windows.Controls;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public partial class BookmarkView : System.Windows.Controls.UserControl
    {
        public BookmarkView()
        {
            InitializeComponent();
        }

        public BookmarkViewModel ViewModel
        {
            get
            {
                return DataContext as BookmarkViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        private void TreeViewControl_OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            Select(e.SelectedNodes);
        }

        private void TreeViewControl_OnSelectedNodeClicked(object sender, SelectedNodesChangedEventArgs e)
        {
            Select(e.SelectedNodes);
        }

        /// <summary>
        /// Items that are not NodeBase are dropped and an empty selection leaves the view model
        /// unchanged. SelectedNode is set last; its setter runs the node's go-to command, so each
        /// call, including one from a click, navigates again.
        /// </summary>
        private void Select(IEnumerable<INodeViewModel> selectedNodes)
        {
            var nodes = selectedNodes.OfType<NodeBase>().ToList();
            if (!nodes.Any())
            {
                return;
            }
            
            ViewModel.SelectedNodes = nodes;
            ViewModel.SelectedNode = nodes.FirstOrDefault();
        }
    }
}
