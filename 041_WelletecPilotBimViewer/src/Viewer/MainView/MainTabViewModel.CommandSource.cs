/*
 * Exposes the tab's commands and selection queries to the toolbar and the context menus. Most
 * commands read the objects tree's selection through SelectedNodes when they run, so they act on
 * whatever is selected at that moment. Some commands are passed through from the render view or
 * the tree view model. Others use the collisions tab's open journal issues or the BIM server.
 * InitializeCommands must run before anything reads the command properties, because the properties
 * stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Bim.DataProvider.Data;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    /// <summary>
    /// The tab as the viewer's main command source: the commands the objects browser's toolbar, the
    /// tree's and the render view's context menus offer, over the objects tree's selection.
    /// </summary>
    public partial class MainTabViewModel : IMainCommandSource
    {
        /// <summary>
        /// A missing tree or selection gives an empty list, so nothing below ever sees null.
        /// </summary>
        private IReadOnlyList<ObjectNodeViewModel> SelectedNodes => (IReadOnlyList<ObjectNodeViewModel>)ObjectsTree?.SelectedObjects ?? Array.Empty<ObjectNodeViewModel>();

        /// <summary>
        /// Only model-part nodes count, each part once even when several of its nodes are selected.
        /// </summary>
        private IEnumerable<Guid> SelectedModelPartIds => SelectedNodes.Where(n => n.IsModelPart).Select(n => n.ModelPartId).Distinct();

        /// <summary>
        /// The commands exist before the objects browser, which builds its toolbar from them.
        /// </summary>
        private void InitializeCommands()
        {
            // Its checked state shows the versions panel (MainTabView binds it).
            ToggleVersionsVisibilityCommand = new ToggleDelegateCommand(c => { });
            // Enabled only while something is selected.
            ZoomToFitSelectedCommand = new DelegateCommand(() => RenderViewerViewModel.ZoomToFit(SelectedNodes.Select(n => n.NodeId).ToArray()), () => !IsNoObjectSelected());
            // Fits every object currently visible, whatever the selection.
            ZoomToFitCommand = new DelegateCommand(() => RenderViewerViewModel.ZoomToFit(ObjectsTree.GetObjectIdsWithVisibleState().ToArray()));
            OpenSourceFileLocationCommand = new DelegateCommand(OpenSourceFileLocation);
            BuildReportCommand = new DelegateCommand<Guid?>(BuildReport);
            HideAllButSelectedNodeCommand = new DelegateCommand(() => ObjectsTree.SetSelectedObjectsAndIsolate(SelectedNodes.Select(n => n.NodeId).ToList(), true), () => !IsNoObjectSelected());
            // Enabled while at least one selected node is not hidden. If one of two selected nodes
            // is hidden, both Hide and Show are enabled.
            HideSelectedNodesCommand = new DelegateCommand(() => ObjectsTree.ChangeNodesVisibility(SelectedNodes.Select(n => n.NodeId).ToList(), false),
                () => SelectedNodes.Any(n => !ObjectsTree.GetObjectIdsWithHiddenState().Contains(n.NodeId)));
            ShowSelectedNodesCommand = new DelegateCommand(() => ObjectsTree.ChangeNodesVisibility(SelectedNodes.Select(n => n.NodeId).ToList(), true),
                () => SelectedNodes.Any(n => ObjectsTree.GetObjectIdsWithHiddenState().Contains(n.NodeId)));
            // Links only the first selected node, at the revision chosen in the versions panel;
            // with nothing selected, a null node id is passed on.
            CopyLinkCommand = new DelegateCommand(() => UriHelper.CopyNodeIdUri(SelectedNodes.FirstOrDefault()?.NodeId, VersionController.SelectedRevision, _pilotServices.ClientInfo.ConnectionString));
            RebuildModelPartsCommand = new DelegateCommand(RebuildModelParts);
            ShowIssueItemCommand = new DelegateCommand<Guid?>(ShowIssueItem);
        }

        public IObjectsRepository Repository => _pilotServices.Repository;

        public ToggleDelegateCommand ToggleVersionsVisibilityCommand { get; private set; }

        public IToggleDelegateCommand ToggleAddClipPlaneModeCommand => RenderViewerViewModel.ToggleAddClipPlaneModeCommand;

        public IToggleDelegateCommand ToggleAddClipBoxCommand => RenderViewerViewModel.ToggleAddClipBoxCommand;

        public ICommand ZoomToFitSelectedCommand { get; private set; }

        public ICommand ZoomToFitCommand { get; private set; }

        public ICommand OpenSourceFileLocationCommand { get; private set; }

        public ICommand BuildReportCommand { get; private set; }

        public ICommand IsolateSelectedCommand => ObjectsBrowser.ObjectsTreeViewModel.IsolateSelectedCommand;

        public ICommand ResetHiddenNodesCommand => ObjectsBrowser.ObjectsTreeViewModel.ResetHiddenNodesCommand;

        public ICommand HideAllButSelectedNodeCommand { get; private set; }

        public ICommand HideSelectedNodesCommand { get; private set; }

        public ICommand ShowSelectedNodesCommand { get; private set; }

        public ICommand CopyLinkCommand { get; private set; }

        public ICommand RebuildModelPartsCommand { get; private set; }

        public ICommand UnloadSelectedCommand => ObjectsTree.UnloadSelectedCommand;

        public ICommand LoadSelectedCommand => ObjectsTree.LoadSelectedCommand;

        public IPilotServiceProvider ServiceProvider => _pilotServices.ServiceProvider;

        /// <summary>
        /// Empty when there is no collisions tab or no journal is open.
        /// </summary>
        private IReadOnlyList<IssueItem> JournalIssues => _collisionsTab?.MainViewModel.JournalDetails?.Issues ?? Array.Empty<IssueItem>();

        /// <summary>
        /// True while a clash journal is open in the clash journals tab.
        /// </summary>
        public bool IsInCollisionDetectorMode => _collisionsTab?.MainViewModel.IsInDetails == true;

        /// <summary>
        /// The open journal's issues of the one selected node.
        /// </summary>
        public List<IssueItem> IssuesForSelectedNode => SelectedNodes.Count != 1 ? new List<IssueItem>()
            : JournalIssues.Where(i => i.FirstIfcNode == SelectedNodes[0].NodeId || i.SecondIfcNode == SelectedNodes[0].NodeId).ToList();

        public ICommand ShowIssueItemCommand { get; private set; }

        /// <summary>
        /// Leaves new-remark mode: the checked remark type command is unchecked.
        /// </summary>
        public bool CancelNewRemarkMode()
        {
            // Null when no remark mode command is checked.
            var command = RenderViewerViewModel.CheckedToggleAddPointRemarkModeCommand;
            if (command == null || !command.IsChecked)
                return false;
            // Returns true only when a mode was on and has now been turned off.
            command.IsChecked = false;
            return true;
        }

        public bool IsNoObjectSelected() => SelectedNodes.Count == 0;

        /// <summary>
        /// Needs a coordination model and no project load in progress.
        /// </summary>
        public bool CanBuildReport() => CoordinationModelId.HasValue && !IsProjectLoadingInProgress;

        public SelectionContext GetSelectionContext()
        {
            // Read once, so every flag below is computed from the same selection.
            var nodes = SelectedNodes;
            if (nodes.Count == 0)
                return SelectionContext.None;

            var context = SelectionContext.None;
            // For example, two model parts, one of them unloaded, give ModelPartsIncluded,
            // ModelPartsOnly and UnloadedIncluded, but not SingleObj.
            if (nodes.Count == 1)
                context |= SelectionContext.SingleObj;
            if (nodes.Any(n => n.IsModelPart))
                context |= SelectionContext.ModelPartsIncluded;
            if (nodes.All(n => n.IsModelPart))
                context |= SelectionContext.ModelPartsOnly;
            // The loading-related flags are taken only from nodes that are ModelPartNodeViewModel
            // instances.
            var modelParts = nodes.OfType<ModelPartNodeViewModel>().ToList();
            if (modelParts.Any(p => !p.IsLoaded))
                context |= SelectionContext.UnloadedIncluded;
            if (modelParts.Any(p => p.ModelPartInfo.ShortcutId != Guid.Empty))
                context |= SelectionContext.ShortcutsIncluded;
            if (modelParts.Any(p => p.ModelPartInfo.ModelPartState.state == ModelPartLoadingState.Exception))
                context |= SelectionContext.UnloadedDueToErrorIncluded;
            if (modelParts.Any(p => p.ModelPartInfo.ModelPartState.state == ModelPartLoadingState.Loading))
                context |= SelectionContext.UnloadedDueToLoadingInProgressIncluded;
            return context;
        }

        public IReadOnlyList<IModelElementId> GetSelectedObjects()
        {
            // Each node id is split into its model part id and its node id.
            return SelectedNodes.Select(n => (IModelElementId)new ModelElementId(n.NodeId.ModelPartId, n.NodeId.NodeId)).ToList();
        }

        public IDataObject GetModelPart(Guid modelPartId) => Repository.GetCachedObject(modelPartId);

        /// <summary>
        /// The issue's two elements are selected and zoomed to.
        /// </summary>
        private void ShowIssueItem(Guid? issueId)
        {
            // An id that is not among the open journal's issues, including null, does nothing.
            var issue = JournalIssues.FirstOrDefault(i => i.Id == issueId);
            if (issue == null)
                return;
            // All issues are passed together with the chosen one, which is highlighted among them.
            CollisionsJournalsService.HighlightCollisions(JournalIssues, new[] { issue });
            CollisionsJournalsService.ZoomToFitCollision(new[] { issue.FirstIfcNode, issue.SecondIfcNode });
        }

        /// <summary>
        /// The source file of the selected model part is shown in the client.
        /// </summary>
        private void OpenSourceFileLocation()
        {
            // Only the first selected model part's first related source file is used; when there
            // is none, nothing opens.
            var sourceFileId = SelectedModelPartIds.Select(GetModelPart).FirstOrDefault()?.RelatedSourceFiles.FirstOrDefault() ?? Guid.Empty;
            if (sourceFileId != Guid.Empty)
                _pilotServices.TabServiceProvider.ShowElement(sourceFileId);
        }

        /// <summary>
        /// The report is built for the selected model parts, or for the coordination model when
        /// nothing is selected.
        /// </summary>
        private void BuildReport(Guid? reportId)
        {
            // Without a report id, nothing is built.
            if (!reportId.HasValue)
                return;
            // The report receives the ids boxed as objects. For example, with two selected parts
            // of one model it receives those two part ids, and with nothing selected it receives
            // the coordination model id.
            var ids = IsNoObjectSelected()
                ? new object[] { CoordinationModelId }
                : SelectedModelPartIds.Select(id => (object)id).ToArray();
            _pilotServices.TabServiceProvider.ShowElement(reportId.Value, DateTime.MinValue, ids);
        }

        /// <summary>
        /// Each selected model part's source file is processed again on the BIM server.
        /// </summary>
        private async void RebuildModelParts()
        {
            // ToList takes a snapshot, so a selection change during the awaits does not alter the
            // loop. Parts are rebuilt one at a time, each with a new operation id.
            foreach (var modelPartId in SelectedModelPartIds.ToList())
            {
                var sourceFileId = GetModelPart(modelPartId)?.RelatedSourceFiles.FirstOrDefault() ?? Guid.Empty;
                // A model part with no related source file is skipped.
                if (sourceFileId == Guid.Empty)
                    continue;
                await ProcessingServerCommands.RebuildAsync(Repository, sourceFileId, Guid.NewGuid(), _dispatcher);
                // Raised only after the rebuild request for this part has completed.
                OnRebuildOperationStarted(modelPartId);
            }
        }
    }
}
