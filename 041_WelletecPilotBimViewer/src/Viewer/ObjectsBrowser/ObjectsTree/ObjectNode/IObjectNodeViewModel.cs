/*
 * Describes one node in the object tree. It joins tree selection, property change notification and
 * a model element id with child change counters, conflict and error flags, node identity, parent
 * id and editing of the child list. The counters and flags have setters, so another component can
 * write aggregated figures into a node. NodeId, ObjectState and the type data are read-only. Each
 * node holds a reference to the IObjectNodesOwner it reports to.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls;
using ChangeTag = Welletec.Pilot.BimViewer.Controls.ChangeTag;
using Welletec.Pilot.BimViewer.Controls.BimTreeView;
using Welletec.Pilot.Theme.Controls;
using System;
using System.ComponentModel;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{

    public interface IObjectNodeViewModel : ISelectableTreeNode, INotifyPropertyChanged, IModelElementId
    {
        IObjectNodesOwner ObjectNodesOwner { get; }

        bool DetailsAreVisible { get; set; }

        int ChildrenAdded { get; set; }

        int ChildrenModified { get; set; }

        int ChildrenAttributesModified { get; set; }

        int ChildrenDeleted { get; set; }

        int ChildrenUnchanged { get; set; }

        int Conflicts { get; set; }

        bool IsSelfConflict { get; set; }

        int Errors { get; set; }

        bool HasError { get; set; }

        ChangeTag.ChangeKind? SelfChangeKind { get; set; }

        /// <summary>
        /// The fake geometry node is typed as the concrete ObjectNodeViewModel rather than as this
        /// interface.
        /// </summary>
        ObjectNodeViewModel FakeGeometryNode { get; }

        bool IsLogicalNode { get; }

        IfcNodeId NodeId { get; }

        /// <summary>
        /// ParentId is a plain Guid with a setter, while NodeId is an IfcNodeId with no setter.
        /// </summary>
        Guid ParentId { get; set; }

        IfcNodeState ObjectState { get; }

        string Type { get; }

        string TypeDisplayText { get; }

        string ParseErrors { get; set; }

        IfcRepresentationStatus RepresentationStatus { get; }

        string RepresentationStatusDetails { get; }

        bool IsModelPart { get; }

        bool IsModelPartFolder { get; }

        bool IsFakeNode { get; }

        bool HasState(IfcNodeState toCheck);

        /// <summary>
        /// These setters are methods, beside the interface's settable properties.
        /// </summary>
        void SetIsChecked(bool value);
        void SetIsEnabled(bool value);
        /// <summary>
        /// Children are added and removed as concrete ObjectNodeViewModel instances, not as this
        /// interface.
        /// </summary>
        void AddChild(ObjectNodeViewModel child);

        void RemoveChild(ObjectNodeViewModel child);

        /// <summary>
        /// The updated node defaults to null, so Update can be called with no argument.
        /// </summary>
        void Update(IfcNode updatedNode = null);

        void ClearChildren();

        /// <summary>
        /// GetSourceId returns an IfcNodeId of its own, separate from the NodeId property.
        /// </summary>
        IfcNodeId GetSourceId();
    }

    /// <summary>
    /// Nothing else in this namespace block references this enum.
    /// </summary>
    public enum ModelPartFolderState
    {
        Loaded,
        Unloaded,
        PartialyLoaded
    }
}
