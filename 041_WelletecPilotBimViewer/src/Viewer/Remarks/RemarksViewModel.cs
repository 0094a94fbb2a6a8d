using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    /// <summary>
    /// The remarks of the coordination model's info side bar: the remarks of the loaded model parts
    /// (the model tab subscribes it to its data update service through a DispatchingRemarksUpdater),
    /// each shown in the scene by a touch point at its placement on its object, which the remarks
    /// controller selects and opens; and the new remark commands, one a remark type: the checked one
    /// is the render view's remark placement command.
    /// </summary>
    public class RemarksViewModel : PropertyChangedBase, IRemarksUpdater, IDisposable
    {
        private readonly RenderViewerViewModel _renderViewerViewModel;
        private readonly RemarksController _remarksController;
        private readonly Dictionary<Guid, IfcNodeId> _remarkNodes = new Dictionary<Guid, IfcNodeId>();
        private readonly Dictionary<Guid, IRemarkItem> _remarkItems = new Dictionary<Guid, IRemarkItem>();
        private readonly IObjectsRepository _repository;
        private readonly IPilotServices _pilotServices;
        private readonly MainTabViewModel _mainTab;

        public RemarksViewModel(RenderViewerViewModel renderViewerViewModel, RemarksController remarksController, IPilotServices pilotServices,
            MainTabViewModel mainTab)
        {
            var repository = pilotServices.Repository;
            _pilotServices = pilotServices;
            _mainTab = mainTab;
            _renderViewerViewModel = renderViewerViewModel;
            _remarksController = remarksController;
            _repository = repository;
            _remarksController.RemarkItems = _remarkItems;
            NewRemarkCommands = repository.GetRemarksTypesByName().Values
                .Select(type => (INewRemarkToggleDelegateCommand)new NewRemarkToggleDelegateCommand(type, OnNewRemarkCommandChanged))
                .ToList();
        }

        /// <summary>
        /// The new remark commands, one a remark type.
        /// </summary>
        public IReadOnlyList<INewRemarkToggleDelegateCommand> NewRemarkCommands { get; }

        /// <summary>
        /// Gives the remark items their viewpoints (the tab makes it after the remarks list).
        /// </summary>
        public IViewpointsService ViewpointsService { get; set; }

        /// <summary>
        /// The remark items of the loaded model parts' remarks, by id.
        /// </summary>
        public IReadOnlyDictionary<Guid, IRemarkItem> RemarkItems => _remarkItems;

        /// <summary>
        /// The same remark items as a list the remarks list view binds to (the dictionary tells no view of changes).
        /// </summary>
        public ObservableCollection<IRemarkItem> Items { get; } = new ObservableCollection<IRemarkItem>();

        public void Initialize()
        {
        }

        /// <summary>
        /// A checked command becomes the render view's remark placement command (the next click on an
        /// element places a remark of its type) and unchecks the others; unchecked, placement ends.
        /// </summary>
        private void OnNewRemarkCommandChanged(ToggleDelegateCommand command)
        {
            var newRemarkCommand = (INewRemarkToggleDelegateCommand)command;
            if (newRemarkCommand.IsChecked)
            {
                foreach (var other in NewRemarkCommands.Where(c => c != newRemarkCommand && c.IsChecked))
                    other.IsChecked = false;
                _renderViewerViewModel.CheckedToggleAddPointRemarkModeCommand = newRemarkCommand;
            }
            else if (_renderViewerViewModel.CheckedToggleAddPointRemarkModeCommand == newRemarkCommand)
            {
                _renderViewerViewModel.CheckedToggleAddPointRemarkModeCommand = null;
            }
        }

        /// <summary>
        /// A remark with a placement gets (again) a touch point on its object; one without stays out
        /// of the scene.
        /// </summary>
        public void AddOrUpdateRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks)
        {
            using (var updateScene = _renderViewerViewModel.UpdateScene(false))
            {
                foreach (var remark in remarks)
                {
                    AddOrUpdateRemarkItem(modelPartInfo, remark);
                    var nodeId = new IfcNodeId(remark.GetIfcNodeIdFromAttributes(), modelPartInfo.Id);
                    // A remark placed in this tab has its touch point already: it is replaced as well.
                    if (_renderViewerViewModel.RemarkIds.ContainsKey(remark.Id) && !_remarkNodes.ContainsKey(remark.Id))
                        _remarkNodes[remark.Id] = nodeId;
                    RemoveTouchPoint(updateScene, remark.Id);
                    var placement = remark.GetPlacementFromAttributes();
                    if (placement == null || updateScene == null)
                        continue;
                    _renderViewerViewModel.RemarkIds[remark.Id] = updateScene.AddTouchPoint(placement,
                        _renderViewerViewModel.GetTouchPointColorByType(remark.Type), TouchPointType.Remark, nodeId);
                    _remarkNodes[remark.Id] = nodeId;
                    _remarksController.AddRemark(remark.Id, nodeId, remark.Type);
                }
            }
        }

        /// <summary>
        /// A remark's item is made once, with its commands, and updated from each new version of its object.
        /// </summary>
        private void AddOrUpdateRemarkItem(IModelPartInfo modelPartInfo, IDataObject remark)
        {
            if (!_remarkItems.TryGetValue(remark.Id, out var item))
            {
                var commands = new RemarkCommandsSource(_remarksController, _renderViewerViewModel, _pilotServices, () => ViewpointsService, _mainTab);
                item = new RemarkItem(modelPartInfo.Id, _repository, ViewpointsService, commands);
                _remarkItems[remark.Id] = item;
                Items.Add(item);
            }

            item.ModelPartId = modelPartInfo.Id;
            item.UpdateOrInitialize(remark);
            item.RemarkCommandsSource.InvalidateCommands(item);
            item.InitViewPoint(remark);
        }

        private void RemoveRemarkItem(Guid remarkId)
        {
            if (!_remarkItems.TryGetValue(remarkId, out var item))
                return;
            _remarkItems.Remove(remarkId);
            Items.Remove(item);
            item.Dispose();
        }

        public void DeleteRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
            using (var updateScene = _renderViewerViewModel.UpdateScene(false))
                foreach (var remarkId in remarks)
                {
                    RemoveTouchPoint(updateScene, remarkId);
                    RemoveRemarkItem(remarkId);
                }
        }

        /// <summary>
        /// The remarks on the unloaded nodes leave the scene.
        /// </summary>
        public void CleanRemarks(IEnumerable<IfcNodeId> nodesUnloaded)
        {
            var nodes = new HashSet<IfcNodeId>(nodesUnloaded);
            var remarks = _remarkNodes.Where(x => nodes.Contains(x.Value)).Select(x => x.Key)
                .Union(_remarkItems.Values.Where(x => nodes.Contains(x.NodeId)).Select(x => x.Id)).ToList();
            using (var updateScene = _renderViewerViewModel.UpdateScene(false))
                foreach (var remarkId in remarks)
                {
                    RemoveTouchPoint(updateScene, remarkId);
                    RemoveRemarkItem(remarkId);
                }
        }

        private void RemoveTouchPoint(IUpdateScene updateScene, Guid remarkId)
        {
            if (!_remarkNodes.TryGetValue(remarkId, out var nodeId))
                return;
            if (_renderViewerViewModel.RemarkIds.TryGetValue(remarkId, out var touchPointId))
                updateScene?.DeleteTouchPoint(touchPointId, nodeId);
            _renderViewerViewModel.RemarkIds.Remove(remarkId);
            _remarkNodes.Remove(remarkId);
            _remarksController.RemoveRemark(remarkId);
        }

        public void Dispose()
        {
            foreach (var command in NewRemarkCommands.Where(c => c.IsChecked))
                command.IsChecked = false;
            foreach (var item in _remarkItems.Values)
                item.Dispose();
            _remarkItems.Clear();
            Items.Clear();
        }
    }
}
