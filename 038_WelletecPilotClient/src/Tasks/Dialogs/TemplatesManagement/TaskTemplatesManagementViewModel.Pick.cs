using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The template pickers' form of the dialog (the tasks' and the drive's template commands):
    /// the list opens on the folder and the chosen template is SelectedTemplate, read once the
    /// dialog closed with true.
    /// </summary>
    public partial class TaskTemplatesManagementViewModel
    {
        public TaskTemplatesManagementViewModel(IViewModelContext viewModelContext, TemplateFolder folder) : this(viewModelContext)
        {
            // Without the save panel, OnSelectedNodesChanged ignores the selection; the picker
            // follows it here, and OK needs a template.
            _submitCommand = new DelegateCommand(() => CloseView(SelectedTemplate != null), () => SelectedTemplate != null);
            _objectsListViewerViewModel.SelectedNodesChanged += OnPickerSelectedNodesChanged;
            if (folder != null)
                _objectsListViewerViewModel.ShowNode(new NavigationTarget(folder.Id), true);
        }

        private void OnPickerSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            var selectedNodes = e.SelectedNodes.ToList();
            SelectedItem = selectedNodes.Count == 1 && selectedNodes[0] != _objectsListViewerViewModel.CurrentParent
                ? selectedNodes[0] as IObjectNodeViewModel
                : null;
        }
    }
}
