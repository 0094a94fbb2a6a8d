/*
 * Hosts the task viewer inside a tab and handles what the tab host asks of it. It creates the
 * viewer with a result limit of 1000 and a node factory, passes activation and org-unit changes to
 * it, and builds a new viewer on reconnect. Navigation picks a task by id and, if the task is not
 * loaded yet, leaves the id with the viewer for later. The tab state saves the selected task ids;
 * restoring it navigates to the first one.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TaskNode;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The tasks tab: holds the task viewer, points it at the task a navigation names and keeps
    /// the selected task in the tab's saved state.
    /// </summary>
    internal class NextTasksTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose, IDisposable
    {
        /// <summary>
        /// How many tasks a filter's search brings at most.
        /// </summary>
        private const int SearchResultsToLoad = 1000;

        /// <summary>
        /// The context shared by every viewer this tab creates, including the ones rebuilt on
        /// reconnect.
        /// </summary>
        private readonly IViewModelContext _viewModelContext;
        private readonly ITitleChangeProvider _titleChangeProvider;
        /// <summary>
        /// Used for the viewers this tab creates when no other signer is passed in.
        /// </summary>
        private readonly IDocumentSigner _documentSigner;
        private NextTaskViewerViewModel _taskViewerViewModel;

        public NextTasksTabViewModel(IViewModelContext viewModelContext, ITitleChangeProvider titleChangeProvider, IDocumentSigner documentSigner)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _titleChangeProvider = titleChangeProvider ?? throw new ArgumentNullException(nameof(titleChangeProvider));
            // Only the context and title provider are checked for null; the signer is stored as
            // given.
            _documentSigner = documentSigner;
            _taskViewerViewModel = CreateTaskViewer();
        }

        public NextTaskViewerViewModel TaskViewerViewModel
        {
            get => _taskViewerViewModel;
            private set
            {
                _taskViewerViewModel = value;
                NotifyOfPropertyChange(nameof(TaskViewerViewModel));
            }
        }

        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        public void Clear(bool isClose = false)
        {
            // The viewer is disposed only when the tab closes; other clears keep it alive.
            if (isClose)
                _taskViewerViewModel.Dispose();
        }

        public void NotifyOrgUnitChanged()
        {
            // An org-unit change empties the list and runs the current filter's search again.
            _taskViewerViewModel.Reload();
        }

        public void OnLocationChanged()
        {
        }

        /// <summary>
        /// The viewer is built again over the new connection's context.
        /// </summary>
        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            // The old viewer is disposed before it is replaced, so its search is stopped and its
            // callbacks are ignored.
            _taskViewerViewModel.Dispose();
            TaskViewerViewModel = CreateTaskViewer(multiSelectManager);
        }

        public bool CloseOnReconnect()
        {
            return false;
        }

        public TabS GetTabState()
        {
            // All selected ids are saved, though restoring uses only the first one.
            return new TabS
            {
                TabType = TabType.NextTask,
                Selection = GuidListS.FromList(_taskViewerViewModel.SelectedTasks.Select(x => x.StorageItem.Id).ToList())
            };
        }

        public void ApplyTabState(TabS state)
        {
            // A null state, no selection or an empty first id leaves the viewer unchanged.
            var id = state?.Selection?.List?.FirstOrDefault() ?? Guid.Empty;
            if (id != Guid.Empty)
                NavigateTo(new NavigationTarget(id) { Type = NavTargetType.Task });
        }

        /// <summary>
        /// Shows the tasks tab itself, or the task the target names (selected once the list holds
        /// it); other targets belong to other tabs.
        /// </summary>
        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            // Targets other than tasks return false, leaving them for other tabs.
            if (navigationTarget == null ||
                navigationTarget.Type != NavTargetType.Task)
                return false;

            // A task target with an empty id just shows this tab.
            if (navigationTarget.ObjectId == Guid.Empty)
                return true;

            // When the node is not in the list yet, the id waits until a loaded batch holds it;
            // both ways report success.
            if (!_taskViewerViewModel.SelectNode(navigationTarget.ObjectId))
                _taskViewerViewModel.SelectWhenLoaded(navigationTarget.ObjectId);
            return true;
        }

        public void SetIsActive(bool isActive)
        {
            _taskViewerViewModel.SetIsActive(isActive);
        }

        public void Dispose()
        {
            _taskViewerViewModel.Dispose();
        }

        private NextTaskViewerViewModel CreateTaskViewer(IDocumentSigner documentSigner = null)
        {
            // A null signer argument falls back to the one the tab was created with; each viewer
            // gets its own node factory.
            return new NextTaskViewerViewModel(_viewModelContext, documentSigner ?? _documentSigner, _titleChangeProvider,
                new NextTaskNodeFactory(_viewModelContext), SearchResultsToLoad);
        }
    }
}
