/*
 * Backs the projects explorer view. It builds an object list viewer over the repository, filtered
 * by ListViewTypeFilter, and exposes one command that shows the mounted files of the current
 * selection. Whether that command is available depends on the selected nodes, so every selection
 * change in the list viewer makes the command query CanMount again.
 */
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.ProjectsExplorer;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Controls;
using System;

namespace Welletec.Pilot.ThreeDStorage.ProjectsExplorer
{
    public class ProjectsExplorerViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly DelegateCommand _mountCommand;

        public ProjectsExplorerViewModel(IViewModelContext viewModelContext)
        {
            // In WPF an underscore in label text marks an access key; every underscore is removed
            // from the resource text so the caption shows without one.
            _mountCommand = new DelegateCommand(Mount, CanMount) { Caption = Resources.OpenProjectFiles.Replace("_", string.Empty) };

            // The repository is passed as a lambda, so it is read from the context when the filter
            // invokes it rather than here at construction.
            var filter = new ListViewTypeFilter(() => viewModelContext.Context.GetRepository());
            var viewModelFactory = new NodeViewModelFactory();
            var projectsExplorerObjectsViewModel = new ProjectsExplorerObjectsViewModel(viewModelContext, new ObjectsViewProperties(filter, true, null), viewModelFactory);
            ObjectListViewerViewModel = new ProjectsExplorerObjectListViewerViewModel(projectsExplorerObjectsViewModel,
                                                                                      viewModelContext.EventAggregator,
                                                                                      viewModelContext.Context,
                                                                                      viewModelContext.ConnectionListener,
                                                                                      viewModelContext.ViewModelFactory,
                                                                                      viewModelContext.DialogService);
            // Without this handler the mount command would keep the enabled state it had before
            // the selection changed.
            ObjectListViewerViewModel.SelectedNodesChanged += SelectedNodesChanged;
        }

        private void SelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            _mountCommand.RaiseCanExecuteChanged();
        }

        public ObjectListViewerViewModel ObjectListViewerViewModel { get; private set; }

        public ICommand MountCommand
        {
            get { return _mountCommand; }
        }

        public string Title
        {
            get { return Resources.ProjectsExplorerTitle; }
        }

        public override string ToString()
        {
            return "AUIDProjectsExplorer";
        }

        private void Mount()
        {
            ObjectListViewerViewModel.ObjectsListViewModel.ShowMountedFiles(ObjectListViewerViewModel.ObjectsListViewModel.SelectedNodes);
        }

        /// <summary>
        /// Checks the same SelectedNodes that Mount later acts on; the extra true argument goes to
        /// CanShowMountedFiles unchanged.
        /// </summary>
        private bool CanMount()
        {
            return ObjectListViewerViewModel.ObjectsListViewModel.CanShowMountedFiles(ObjectListViewerViewModel.ObjectsListViewModel.SelectedNodes, true);
        }
    }
}
