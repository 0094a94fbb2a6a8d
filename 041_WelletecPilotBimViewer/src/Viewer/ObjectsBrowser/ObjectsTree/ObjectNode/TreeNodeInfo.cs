using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    /// <summary>
    /// A node found in the tree: its id and its IFC type.
    /// </summary>
    public class TreeNodeInfo
    {
        public TreeNodeInfo(IfcNodeId nodeId, string type)
        {
            NodeId = nodeId;
            Type = type;
        }

        public IfcNodeId NodeId { get; }

        public string Type { get; }
    }
}
