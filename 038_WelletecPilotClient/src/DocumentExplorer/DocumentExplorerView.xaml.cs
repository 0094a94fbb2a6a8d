using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments;
using Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView;
using Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.VisualElements.Tools;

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

        /// <summary>
        /// The linked tabs' menus come from their directors, built anew on each opening: the linked
        /// objects' from the list's selected attachments, the tasks' from the list's view model.
        /// </summary>
        private void OnLinkedTabContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var list = (ListBox)sender;
            IContextMenuDirector director;
            if (list.DataContext is LinkedObjectsViewModel linkedObjects)
            {
                AttachmentsContextMenuDirector.SetAttachmentsManager(list, linkedObjects);
                AttachmentsContextMenuDirector.SetSelectedAttachments(list, list.SelectedItems);
                director = new LinkedObjectsContextMenuDirector();
            }
            else
            {
                director = (IContextMenuDirector)new LinkedNextTasksListViewContextMenuDirector().Convert(list.DataContext, null, null, null);
            }
            var builder = new ContextMenuBuilder(list.ContextMenu.Items);
            builder.Clear();
            director.Construct(builder, list);
        }
    }
}
