/*
 * A view-model node over one IfcNode in the objects tree. It holds the check, visibility and
 * expansion state and passes visibility and expansion changes to the IObjectNodesOwner as one-node
 * arrays; checking a node also sets its visibility. Most display properties read straight from the
 * current IfcNode, so Update swaps the source and re-raises them. The child methods re-raise
 * HasChildren and ShowExpander, which are computed from the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.BimUtils;
using ChangeTag = Welletec.Pilot.BimViewer.Controls.ChangeTag;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{
    /// <summary>
    /// A node of the objects tree over one IFC node. A fake node groups children whose real
    /// parent is not in the tree; it stands for no element of its own.
    /// </summary>
    public class ObjectNodeViewModel : PropertyChangedBase, IObjectNodeViewModel
    {
        private readonly TreeNodesCollection<ObjectNodeViewModel> _children;
        private IfcNode _source;
        private ITreeNode _parent;
        private bool _isVisible = true;
        private bool _showChildren;
        private bool _isChecked = true;
        private bool _isEnabled = true;
        private bool _isSelected;
        private bool _isHighlighted;
        private bool _detailsAreVisible;

        public ObjectNodeViewModel(IfcNode source, IObjectNodesOwner objectNodesOwner, bool isFakeNode)
        {
            _source = source;
            ObjectNodesOwner = objectNodesOwner;
            IsFakeNode = isFakeNode;
            // Taken from the node here. The setter is public, so it can be overwritten later, as
            // ModelPartNodeViewModel does.
            ParentId = source.ParentGuid;
            _children = new TreeNodesCollection<ObjectNodeViewModel>(this);
        }

        public IObjectNodesOwner ObjectNodesOwner { get; }

        public virtual bool IsRoot => false;

        public ITreeNode Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                NotifyOfPropertyChange();
            }
        }

        public ITreeNodesCollection<ObjectNodeViewModel> Children => _children;

        ITreeNodesCollection<ITreeNode> ITreeNode.Children => _children;

        public bool HasChildren => _children.Count > 0;

        /// <summary>
        /// The expander shows exactly when there are children, so the child methods raise both
        /// together.
        /// </summary>
        public bool ShowExpander => HasChildren;

        public bool ShowChildren
        {
            get => _showChildren;
            set
            {
                // The equality guard keeps the owner from being told about a change that did not
                // happen.
                if (_showChildren == value)
                    return;
                _showChildren = value;
                NotifyOfPropertyChange();
                // Called after the field and the notification, so the owner already reads the new
                // value from this node.
                ObjectNodesOwner?.OnObjectNodeShowChildrenChanged(new[] { this }, value);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange();
                ObjectNodesOwner?.OnObjectNodeVisibilityChanged(new[] { this }, value);
            }
        }

        /// <summary>
        /// Enabled and checkable are the same flag; SetIsEnabled raises CanBeChecked.
        /// </summary>
        public bool CanBeChecked => _isEnabled;

        /// <summary>
        /// The check box of the node: checked nodes are shown in the scene.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                // Goes through SetIsChecked and then IsVisible, so a user check both ticks the box
                // and reaches the owner through the visibility setter. SetIsChecked on its own
                // changes the box without touching visibility or the owner.
                SetIsChecked(value);
                IsVisible = value;
            }
        }

        public bool IsLoading => false;

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                NotifyOfPropertyChange();
            }
        }

        public virtual ImageSource Icon => null;

        /// <summary>
        /// A null or empty name falls back to the IFC type, so an unnamed element is titled by its
        /// type.
        /// </summary>
        public virtual string Title => string.IsNullOrEmpty(_source.Name) ? _source.Type : _source.Name;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Guid.Empty when the source carries no model part info.
        /// </summary>
        public Guid ModelPartId => _source.ModelPartInfo?.Id ?? Guid.Empty;

        public Guid ElementId => _source.Guid;

        public bool DetailsAreVisible
        {
            get => _detailsAreVisible;
            set
            {
                _detailsAreVisible = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// These counters and flags are plain auto-properties and raise no change notification when
        /// set.
        /// </summary>
        public int ChildrenAdded { get; set; }

        public int ChildrenModified { get; set; }

        public int ChildrenAttributesModified { get; set; }

        public int ChildrenDeleted { get; set; }

        public int ChildrenUnchanged { get; set; }

        public int Conflicts { get; set; }

        public bool IsSelfConflict { get; set; }

        public int Errors { get; set; }

        public bool HasError { get; set; }

        public ChangeTag.ChangeKind? SelfChangeKind { get; set; }

        /// <summary>
        /// The fake child that carries this node's own geometry, when the node has children too.
        /// </summary>
        public ObjectNodeViewModel FakeGeometryNode => _children.FirstOrDefault(c => c.IsFakeNode && c.NodeId == NodeId);

        /// <summary>
        /// A node without meshes of its own: it only groups its children.
        /// </summary>
        public bool IsLogicalNode => IsFakeNode || _source.MeshesProperties == null || _source.MeshesProperties.Count == 0;

        public IfcNodeId NodeId => _source.Id();

        public Guid ParentId { get; set; }

        public IfcNodeState ObjectState => _source.ObjectState;

        public string Type => _source.Type;

        public string TypeDisplayText => _source.GetTypeValue();

        public string ParseErrors { get; set; }

        public IfcRepresentationStatus RepresentationStatus => _source.RepresentationStatusFlag;

        public string RepresentationStatusDetails => _source.RepresentationStatus;

        public virtual bool IsModelPart => false;

        public virtual bool IsModelPartFolder => false;

        public bool IsFakeNode { get; }

        /// <summary>
        /// HasFlag is true only when every bit of toCheck is set in ObjectState. A toCheck of zero
        /// is always true.
        /// </summary>
        public bool HasState(IfcNodeState toCheck) => ObjectState.HasFlag(toCheck);

        /// <summary>
        /// Sets the box and raises IsChecked without the equality check, the visibility change or
        /// the owner callback of the IsChecked setter.
        /// </summary>
        public void SetIsChecked(bool value)
        {
            _isChecked = value;
            NotifyOfPropertyChange(nameof(IsChecked));
        }

        public void SetIsEnabled(bool value)
        {
            _isEnabled = value;
            NotifyOfPropertyChange(nameof(CanBeChecked));
        }

        /// <summary>
        /// HasChildren and ShowExpander are computed from the collection, so they are raised after
        /// each change to it.
        /// </summary>
        public void AddChild(ObjectNodeViewModel child)
        {
            _children.Add(child);
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(ShowExpander));
        }

        public void RemoveChild(ObjectNodeViewModel child)
        {
            _children.Remove(child);
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(ShowExpander));
        }

        public void Update(IfcNode updatedNode = null)
        {
            // Without an argument the source stays and the properties are only re-raised, as
            // ModelPartNodeViewModel does after swapping its own info.
            if (updatedNode != null)
                _source = updatedNode;
            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Type));
            NotifyOfPropertyChange(nameof(TypeDisplayText));
            NotifyOfPropertyChange(nameof(ObjectState));
            NotifyOfPropertyChange(nameof(RepresentationStatus));
            NotifyOfPropertyChange(nameof(RepresentationStatusDetails));
        }

        public void ClearChildren()
        {
            _children.Clear();
            NotifyOfPropertyChange(nameof(HasChildren));
            NotifyOfPropertyChange(nameof(ShowExpander));
        }

        /// <summary>
        /// Gives the same value as NodeId.
        /// </summary>
        public IfcNodeId GetSourceId() => _source.Id();
    }
}
