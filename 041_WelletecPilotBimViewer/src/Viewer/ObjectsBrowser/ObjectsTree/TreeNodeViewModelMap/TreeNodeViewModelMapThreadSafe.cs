/*
 * Wraps an ITreeNodeViewModelMap so that each member runs under one private lock, letting threads
 * add, remove and look up nodes without their calls interleaving. Each member forwards to the
 * wrapped map while holding the lock. Sequence results are copied into lists inside the lock, so
 * callers get a snapshot rather than the live map. AddOrUpdateNodes and GetViewModels make several
 * map calls under a single lock, so no other call can run between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    /// <summary>
    /// The objects tree's map (IObjectsTree.TreeNodesMap): a TreeNodeViewModelMap whose every call
    /// takes one lock, so nodes may be added or looked up away from the UI thread.
    /// </summary>
    public class TreeNodeViewModelMapThreadSafe : ITreeNodeViewModelMapThreadSafe
    {
        private readonly ITreeNodeViewModelMap _map;
        /// <summary>
        /// Private, so no outside code can take this lock and block the map's callers.
        /// </summary>
        private readonly object _lock = new object();

        public TreeNodeViewModelMapThreadSafe(ITreeNodeViewModelMap map)
        {
            _map = map;
        }

        public void Add(IModelPartInfo modelPartInfo, IfcNode node) { lock (_lock) _map.Add(modelPartInfo, node); }

        public void Clear() { lock (_lock) _map.Clear(); }

        public void Remove(IfcNodeId id) { lock (_lock) _map.Remove(id); }

        public ObjectNodeViewModel GetViewModel(IfcNodeId id, bool getOnlyFakeNode = false) { lock (_lock) return _map.GetViewModel(id, getOnlyFakeNode); }

        /// <summary>
        /// ToList runs inside the lock; a lazy sequence would otherwise be enumerated after the
        /// lock is released, while another thread may be changing the map.
        /// </summary>
        public IEnumerable<ObjectNodeViewModel> GetAllViewModels() { lock (_lock) return _map.GetAllViewModels().ToList(); }

        public TreeNodeInfo TryToFindIfcNode(Guid nodeId) { lock (_lock) return _map.TryToFindIfcNode(nodeId); }

        public TreeNodeInfo GetIfcNode(IfcNodeId nodeId) { lock (_lock) return _map.GetIfcNode(nodeId); }

        public ModelPartNodeViewModel GetModelPart(Guid modelPartId) { lock (_lock) return _map.GetModelPart(modelPartId); }

        public void UpdateModelPartNode(IModelPartInfo modelPartInfo) { lock (_lock) _map.UpdateModelPartNode(modelPartInfo); }

        public IReadOnlyList<ModelPartNodeViewModel> GetAllModelParts() { lock (_lock) return _map.GetAllModelParts().ToList(); }

        public void FillParentlessNodes() { lock (_lock) _map.FillParentlessNodes(); }

        /// <summary>
        /// Adds (or updates) each node under its model part, then attaches the ones whose parent
        /// came later; none is dropped here.
        /// </summary>
        public void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, out HashSet<IfcNodeId> removedNodeIds)
        {
            removedNodeIds = new HashSet<IfcNodeId>();
            lock (_lock)
            {
                foreach (var node in nodes)
                    _map.Add(node.ModelPartInfo, node);
                // Runs once after the whole batch, so a child listed before its parent, for
                // example a child at index 0 and its parent at index 1, is still attached.
                _map.FillParentlessNodes();
            }
        }

        public IReadOnlyList<ObjectNodeViewModel> GetViewModels(IEnumerable<IfcNodeId> ids)
        {
            // Ids the map does not know give null and are dropped, so the list can be shorter than
            // ids; ids is enumerated while the lock is held.
            lock (_lock)
                return ids.Select(id => _map.GetViewModel(id)).Where(node => node != null).ToList();
        }
    }
}
