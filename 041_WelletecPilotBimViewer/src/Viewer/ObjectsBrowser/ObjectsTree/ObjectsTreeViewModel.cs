using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Events;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    /// <summary>
    /// The objects tree of a model tab: the coordination model's nodes under its root, and the
    /// selection the render view, its context menu and the side panels read. A selection change is
    /// shown in the scene and raised through SelectedObjectsChanged. Its hidden nodes and the loaded
    /// model parts are what a viewpoint stores and restores.
    /// </summary>
    public class ObjectsTreeViewModel : PropertyChangedBase, IObjectsTree, IObjectNodesOwner, INodesVisibilityStateOwner, IDisposable
    {
        private readonly IMainViewModel _mainViewModel;
        private readonly ICoordinationModel _coordinationModel;
        private readonly ITypeImagesStorage _imageStorage;
        private readonly IType _folderType;
        private readonly HashSet<IfcNodeId> _hiddenIds = new HashSet<IfcNodeId>();
        private readonly HashSet<IfcNodeId> _disabledIds = new HashSet<IfcNodeId>();
        private RootNodeViewModel _root;
        private ITreeNodeViewModelMapThreadSafe _treeNodesMap;

        public ObjectsTreeViewModel(IMainViewModel mainViewModel, ICoordinationModel coordinationModel, ITypeImagesStorage imageStorage, IType folderType)
        {
            _mainViewModel = mainViewModel;
            _coordinationModel = coordinationModel;
            _imageStorage = imageStorage;
            _folderType = folderType;
            UnloadSelectedCommand = new DelegateCommand(() => ForSelectedModelParts(_mainViewModel.OnModelPartUnloadingRequested));
            LoadSelectedCommand = new DelegateCommand(() => ForSelectedModelParts(_mainViewModel.OnModelPartLoadingRequested));
            IsolateSelectedCommand = new DelegateCommand(() => SetSelectedObjectsAndIsolate(SelectedObjects.Select(n => n.NodeId).ToList(), true), () => SelectedObjects.Count > 0);
            ResetHiddenNodesCommand = new DelegateCommand(() => ChangeNodesVisibility(_hiddenIds.ToList(), true));
            HideConflictsCommand = new ToggleDelegateCommand(c => NotifyOfPropertyChange(nameof(HideConflicts)));
            Initialize(Guid.Empty);
        }

        /// <summary>
        /// The objects browser's form: the main command source it is given is the model tab, its main
        /// view model (the tab implements both); the render view is the tab's.
        /// </summary>
        public ObjectsTreeViewModel(IRenderViewerViewModel renderViewerViewModel, IMainCommandSource mainCommandSource, IDialogService dialogService,
            IUpdateDataService updateDataService, INodeStateService nodeStateService, ICoordinationModel coordinationModel, ITypeImagesStorage imageStorage)
            : this((IMainViewModel)mainCommandSource, coordinationModel, imageStorage, mainCommandSource.Repository.GetType("bim_modelPartFolder"))
        {
        }

        public event EventHandler SelectedObjectsChanged;

        /// <summary>
        /// Raised once model parts were asked to load or unload (the browser's loading commands change).
        /// </summary>
        public event EventHandler LoadingModelParts;

        public ICommand IsolateSelectedCommand { get; }

        public ICommand ResetHiddenNodesCommand { get; }

        public ToggleDelegateCommand HideConflictsCommand { get; }

        /// <summary>
        /// The tree's top level, for the view: the root node alone.
        /// </summary>
        public IReadOnlyList<ObjectNodeViewModel> Nodes => new ObjectNodeViewModel[] { _root };

        public List<ObjectNodeViewModel> SelectedObjects { get; } = new List<ObjectNodeViewModel>();

        public ITreeNodeViewModelMapThreadSafe TreeNodesMap => _treeNodesMap;

        public ICommand UnloadSelectedCommand { get; }

        public ICommand LoadSelectedCommand { get; }

        public IMainCommandSource MainCommandSource => _mainViewModel.RenderViewerViewModel?.MainCommandSource;

        public bool HideConflicts => HideConflictsCommand.IsChecked;

        /// <summary>
        /// A new root for the coordination model; the nodes and the selection of the one before
        /// are dropped.
        /// </summary>
        public void Initialize(Guid coordinationModelId)
        {
            SetSelection(Array.Empty<ObjectNodeViewModel>());
            _hiddenIds.Clear();
            _disabledIds.Clear();
            _root = new RootNodeViewModel(coordinationModelId, this);
            _treeNodesMap = new TreeNodeViewModelMapThreadSafe(new TreeNodeViewModelMap.TreeNodeViewModelMap(_root, this, _imageStorage, _folderType));
            NotifyOfPropertyChange(nameof(Nodes));
        }

        public ICoordinationModel GetCoordinationModel() => _coordinationModel;

        /// <summary>
        /// A click on a node (in the scene or the tree): with Ctrl the node is added to or taken
        /// from the selection; a right click on a selected node keeps the selection (its context
        /// menu is for all of it); otherwise the node alone is selected. A click on no known node
        /// clears the selection, unless Ctrl is held.
        /// </summary>
        public void SelectObjectNode(ObjectClickEventArgs e)
        {
            var node = e.NodeId.IsEmpty ? null : _treeNodesMap.GetViewModel(e.NodeId);
            if (e.IsWithCtrlModifier)
            {
                if (node == null)
                    return;
                var selection = SelectedObjects.Contains(node) ? SelectedObjects.Where(n => n != node) : SelectedObjects.Append(node);
                SetSelection(selection.ToList());
                return;
            }

            if (node != null && e.Button == MouseButton.Right && SelectedObjects.Contains(node))
                return;

            SetSelection(node == null ? Array.Empty<ObjectNodeViewModel>() : new[] { node });
        }

        public void SelectModelPartNode(Guid modelPartId)
        {
            var modelPart = _treeNodesMap.GetModelPart(modelPartId);
            SetSelection(modelPart == null ? Array.Empty<ObjectNodeViewModel>() : new ObjectNodeViewModel[] { modelPart });
        }

        public void SetSelectedObjects(IEnumerable<IfcNodeId> ids)
        {
            SetSelection(_treeNodesMap.GetViewModels(ids));
        }

        /// <summary>
        /// With isolate every other node is hidden, so only the selection stays in the scene.
        /// </summary>
        public void SetSelectedObjectsAndIsolate(IList<IfcNodeId> ids, bool isolate)
        {
            SetSelectedObjects(ids);
            if (isolate)
                ChangeNodesVisibility(_treeNodesMap.GetAllViewModels().Where(n => !n.IsRoot).Select(n => n.NodeId).Except(ids), false);
        }

        public void ClearSelectedObjectIds()
        {
            SetSelection(Array.Empty<ObjectNodeViewModel>());
        }

        public ObjectTreeNodeState GetObjectNodeState(IfcNodeId id)
        {
            var node = _treeNodesMap.GetViewModel(id);
            return node == null ? null : new ObjectTreeNodeState(node.Title, node.IsSelected, !_hiddenIds.Contains(id), _disabledIds.Contains(id));
        }

        public IReadOnlyList<ObjectTreeNodeState> GetObjectNodeStates(IEnumerable<IfcNodeId> ids)
        {
            return ids.Select(GetObjectNodeState).ToList();
        }

        public void ChangeNodesVisibility(IEnumerable<IfcNodeId> nodes, bool visible)
        {
            foreach (var node in _treeNodesMap.GetViewModels(nodes))
                node.IsChecked = visible;
        }

        /// <summary>
        /// A disabled node cannot be checked (the styles manager disables what its filters leave out).
        /// </summary>
        public void ChangeNodesEnabledState(IEnumerable<IfcNodeId> nodes, bool visible)
        {
            foreach (var node in _treeNodesMap.GetViewModels(nodes))
            {
                node.SetIsEnabled(visible);
                if (visible)
                    _disabledIds.Remove(node.NodeId);
                else
                    _disabledIds.Add(node.NodeId);
            }
        }

        public HashSet<IfcNodeId> GetObjectIdsWithVisibleState()
        {
            return new HashSet<IfcNodeId>(_treeNodesMap.GetAllViewModels().Where(n => !n.IsRoot).Select(n => n.NodeId).Where(id => !_hiddenIds.Contains(id)));
        }

        public HashSet<IfcNodeId> GetObjectIdsWithHiddenState()
        {
            return new HashSet<IfcNodeId>(_hiddenIds);
        }

        /// <summary>
        /// A node checked or unchecked in the tree is shown or hidden in the scene.
        /// </summary>
        public void OnObjectNodeVisibilityChanged(IEnumerable<ObjectNodeViewModel> objectNode, bool visible)
        {
            using (var updateScene = _mainViewModel.RenderViewerViewModel?.UpdateScene(false))
            {
                foreach (var node in objectNode)
                {
                    if (visible)
                        _hiddenIds.Remove(node.NodeId);
                    else
                        _hiddenIds.Add(node.NodeId);
                    updateScene?.SetMeshVisibility(node.NodeId, visible);
                }
            }
        }

        public void OnObjectNodeShowChildrenChanged(IEnumerable<ObjectNodeViewModel> objectNode, bool visible)
        {
        }

        #region INodesVisibilityStateOwner

        public bool ShouldDimHiddenNodes { get; set; }

        /// <summary>
        /// The hidden nodes by model part; a hidden node's children are not shown again one by one.
        /// </summary>
        public List<ModelPartNodesVisibilityState> GetNodesVisibilityStates()
        {
            return _hiddenIds.GroupBy(id => id.ModelPartId)
                .Select(g => new ModelPartNodesVisibilityState(g.Key, g.Select(id => id.NodeId).ToList(), new List<Guid>())).ToList();
        }

        /// <summary>
        /// The tree's model parts, each with whether it is loaded.
        /// </summary>
        public List<(Guid modelPartId, bool state)> GetModelPartsStates()
        {
            return _treeNodesMap.GetAllViewModels().Where(n => n.IsModelPart).Select(n => n.ModelPartId).Distinct()
                .Select(id => (id, _coordinationModel.IsModelPartLoaded(id))).ToList();
        }

        /// <summary>
        /// Exactly the given nodes are hidden, the children named shown again.
        /// </summary>
        public void SetNodesVisibility(List<ModelPartNodesVisibilityState> states)
        {
            ResetHiddenNodes();
            ChangeNodesVisibility(states.SelectMany(s => s.HiddenNodesIds.Select(id => new IfcNodeId(id, s.ModelPartId))).ToList(), false);
            ChangeNodesVisibility(states.SelectMany(s => s.VisibleChildrenNodesIds.Select(id => new IfcNodeId(id, s.ModelPartId))).ToList(), true);
        }

        public async Task SetModelPartsStates(List<(Guid modelPartId, bool state)> states)
        {
            foreach (var (modelPartId, _) in states.Where(s => !s.state && _coordinationModel.IsModelPartLoaded(s.modelPartId)))
                _mainViewModel.OnModelPartUnloadingRequested(modelPartId);
            await _coordinationModel.ReloadModelPartsAsync(states.Where(s => s.state && !_coordinationModel.IsModelPartLoaded(s.modelPartId))
                .Select(s => s.modelPartId).ToList());
        }

        public void IsolateSelectedNodes()
        {
            SetSelectedObjectsAndIsolate(SelectedObjects.Select(n => n.NodeId).ToList(), true);
        }

        public void ResetHiddenNodes()
        {
            ChangeNodesVisibility(_hiddenIds.ToList(), true);
        }

        #endregion

        private void SetSelection(IReadOnlyCollection<ObjectNodeViewModel> nodes)
        {
            if (SelectedObjects.Count == nodes.Count && SelectedObjects.All(nodes.Contains))
                return;

            using (var updateScene = _mainViewModel.RenderViewerViewModel?.UpdateScene(false))
            {
                foreach (var node in SelectedObjects.Except(nodes).ToList())
                {
                    node.IsSelected = false;
                    updateScene?.SetMeshSelection(node.NodeId, false);
                }
                foreach (var node in nodes.Except(SelectedObjects).ToList())
                {
                    node.IsSelected = true;
                    updateScene?.SetMeshSelection(node.NodeId, true);
                }
                updateScene?.OnMeshesSelectionComplete(nodes.Count > 0);
            }

            SelectedObjects.Clear();
            SelectedObjects.AddRange(nodes);
            SelectedObjectsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ForSelectedModelParts(Action<Guid> action)
        {
            foreach (var modelPartId in SelectedObjects.Where(n => n.IsModelPart).Select(n => n.ModelPartId).Distinct().ToList())
                action(modelPartId);
            LoadingModelParts?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The browser's loading commands for the selected model parts, with their item names: load
        /// where one of them is not loaded, unload where one is.
        /// </summary>
        public IReadOnlyList<(ICommand, string)> GetAvailableLoadingCommand()
        {
            var modelParts = SelectedObjects.OfType<ModelPartNodeViewModel>().ToList();
            var commands = new List<(ICommand, string)>();
            if (modelParts.Any(p => !p.IsLoaded))
                commands.Add((LoadSelectedCommand, TreeContextMenuItemIds.LoadSelectedNodesCommand));
            if (modelParts.Any(p => p.IsLoaded))
                commands.Add((UnloadSelectedCommand, TreeContextMenuItemIds.UnloadSelectedNodesCommand));
            return commands;
        }

        public void Dispose()
        {
            SelectedObjectsChanged = null;
            LoadingModelParts = null;
        }
    }
}
