/*
 * Maps node ids to tree view models and model part nodes. A node is added together with the info
 * of its model part. Lookups go by IfcNodeId or by a raw Guid. Entries can be removed by id or
 * cleared all at once. The thread-safe variant adds a batch add-or-update that returns the removed
 * ids, and a batch lookup.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    public interface ITreeNodeViewModelMap
    {
        void Add(IModelPartInfo modelPartInfo, IfcNode node);

        void Clear();

        void Remove(IfcNodeId id);

        /// <summary>
        /// getOnlyFakeNode defaults to false, so a call with only an id uses the default lookup.
        /// </summary>
        ObjectNodeViewModel GetViewModel(IfcNodeId id, bool getOnlyFakeNode = false);

        IEnumerable<ObjectNodeViewModel> GetAllViewModels();

        /// <summary>
        /// The TryTo lookup takes a raw Guid, while GetIfcNode takes a typed IfcNodeId; both return
        /// TreeNodeInfo.
        /// </summary>
        TreeNodeInfo TryToFindIfcNode(Guid nodeId);

        TreeNodeInfo GetIfcNode(IfcNodeId nodeId);

        ModelPartNodeViewModel GetModelPart(Guid modelPartId);

        void UpdateModelPartNode(IModelPartInfo modelPartInfo);

        IReadOnlyList<ModelPartNodeViewModel> GetAllModelParts();

        void FillParentlessNodes();
    }

    public interface ITreeNodeViewModelMapThreadSafe : ITreeNodeViewModelMap
    {
        /// <summary>
        /// The ids removed during the batch update come back to the caller as a hash set through
        /// the out parameter.
        /// </summary>
        void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, out HashSet<IfcNodeId> removedNodeIds);
        IReadOnlyList<Viewer.ObjectsBrowser.ObjectsTree.ObjectNode.ObjectNodeViewModel> GetViewModels(IEnumerable<IfcNodeId> ids);
    }
}
