/*
 * Describes the object tree, which tracks selection, visibility and enabled state by node id.
 * Selection can be set from a sequence of ids, from a list of ids with an isolate flag, from a
 * click event or from a model part id. Listeners learn of changes through SelectedObjectsChanged.
 * Initialize takes a coordination model id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Events;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    public interface IObjectsTree
    {
        event EventHandler SelectedObjectsChanged;

        List<ObjectNodeViewModel> SelectedObjects { get; }

        void SetSelectedObjects(IEnumerable<IfcNodeId> ids);

        void SetSelectedObjectsAndIsolate(IList<IfcNodeId> ids, bool isolate);

        void SelectObjectNode(ObjectClickEventArgs e);

        void SelectModelPartNode(Guid modelPartId);

        ObjectTreeNodeState GetObjectNodeState(IfcNodeId id);
        /// <summary>
        /// Batch form of GetObjectNodeState: it takes a sequence of ids and returns a read-only
        /// list.
        /// </summary>
        IReadOnlyList<ObjectTreeNodeState> GetObjectNodeStates(IEnumerable<IfcNodeId> ids);

        /// <summary>
        /// Visibility here is separate from enabled state, which ChangeNodesEnabledState sets from
        /// its own sequence of ids and flag.
        /// </summary>
        void ChangeNodesVisibility(IEnumerable<IfcNodeId> nodes, bool visible);

        void ChangeNodesEnabledState(IEnumerable<IfcNodeId> nodes, bool visible);

        /// <summary>
        /// The ids come back as hash sets, so callers can test membership quickly or combine them
        /// with set operations.
        /// </summary>
        HashSet<IfcNodeId> GetObjectIdsWithVisibleState();
        HashSet<IfcNodeId> GetObjectIdsWithHiddenState();

        /// <summary>
        /// The map is exposed through the thread-safe interface, which adds batch add-or-update and
        /// batch lookup to the base map.
        /// </summary>
        ITreeNodeViewModelMapThreadSafe TreeNodesMap { get; }
        ICommand UnloadSelectedCommand { get; }
        ICommand LoadSelectedCommand { get; }
        void ClearSelectedObjectIds();
        ICoordinationModel GetCoordinationModel();

        void Initialize(Guid coordinationModelId);
    }
}
