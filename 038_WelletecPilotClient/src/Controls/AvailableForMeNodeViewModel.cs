/*
 * Shows a tree node listing the objects that the available-for-me provider reports. On
 * construction, and whenever the provider raises ObjectsIdsChanged, the node clears its children,
 * reads the provider's ids and passes them to a NodeViewModelChildrenLoader. The loader calls back
 * ChildrenLoaded, whose allLoaded flag ends the loading state. Each batch is added without
 * duplicates. Nodes whose source context contains another listed node's id are then dropped from
 * both the children and the provider. The node is visible only while it has children, and its
 * deletion, read-only and synchronization state are fixed constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.Client.Controls
{
    public class AvailableForMeNodeViewModel : NodeViewModel, INavigationAwareNode<Guid>, IChildrenLoaderListener
    {
        /// <summary>
        /// Created with Guid.NewGuid, so the value changes each time the application starts and a
        /// stored id will not match a later run.
        /// </summary>
        public static readonly Guid AvailableForMeNavigationId = Guid.NewGuid();

        private readonly TreeNodesCollection<NodeViewModel> _children;
        private readonly NodeViewModelChildrenLoader _childrenLoader;

        public AvailableForMeNodeViewModel(IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory,
                                           INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _children = new TreeNodesCollection<NodeViewModel>(this);
            
            var connectionListener = _contextWrapper.GetConnectionListener(viewModelContext.DialogService.UiThreadDispatcher);

            // The loader is handed this node as its listener, so results come back through
            // ChildrenLoaded and CancelLoadChildren; it also gets the UI thread dispatcher and low
            // priority.
            _childrenLoader = new NodeViewModelChildrenLoader(_contextWrapper.GetRepository(), viewModelContext.DialogService.UiThreadDispatcher, this, connectionListener, OperationPriority.Low);

            // Any change to the provider's id set triggers a full reload rather than an
            // incremental update.
            _contextWrapper.GetAvailableForMeProvider().ObjectsIdsChanged += (o, e) => ReloadAvailableForMe();
            // Initial load, so children exist before the first change notification arrives.
            ReloadAvailableForMe();
        }

        public SynchronizationState SynchronizationState => SynchronizationState.Synchronized;

        public bool IsDeleted => false;
        public string DeleteUserName => null;
        public IObjectTitleProvider DeleteSource => null;
        public DateTime? DeleteDate => null;
        public ObjectState State => ObjectState.Alive;

        public bool IsReadOnly => false;

        public override string Title => Resources.AvailableForMe;

        public override ImageSource Icon
        {
            get => Icons.Instance.AvailableForMeIcon;
            // The setter ignores the value; the icon is always the themed AvailableForMe icon.
            set { }
        }

        public override bool CanIncludeChildObjects => true;

        public override ITreeNodesCollection<NodeViewModel> Children => _children;

        public override Guid NavigationId => AvailableForMeNavigationId;

        /// <summary>
        /// Derived from the live children, as is visibility in GetIsVisible, so the node disappears
        /// once the list empties.
        /// </summary>
        public override bool HasChildren => _children.Any();
        public override bool IsRoot => false;

        public bool IsSecret => false;

        private void ReloadAvailableForMe()
        {
            // Existing children go first so a reload reflects only the provider's current ids.
            ClearChildren();
            
            var ids = _contextWrapper.GetAvailableForMeProvider().GetObjectsIds().ToList();
            // With no ids the node stays empty, IsLoading is not raised and the loader is not
            // called.
            if (!ids.Any())
            {
                return;
            }

            IsLoading = true;
            _childrenLoader.LoadChildren(ids);
        }

        public void ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded)
        {
            // FillChildren skips ids already present, so overlapping batches do not create
            // duplicates.
            var added = FillChildren(childObjects);
            NormalizeChildren();
            // IsLoading stays true until the loader reports allLoaded.
            IsLoading = !allLoaded;
            OnChildrenLoaded(added);
        }

        private void NormalizeChildren()
        {
            // Example: if objects A and B are both listed and B's Source.Context contains A's id,
            // B is treated as nested under A and removed, leaving only A.
            var ids = new HashSet<Guid>(Children.OfType<ObjectNodeViewModel>().Select(x => x.Id));
            var notNormalized = new List<ObjectNodeViewModel>();
            foreach (var node in Children.OfType<ObjectNodeViewModel>())
            {
                if (ids.Intersect(node.StorageItem.Source.Context).Any())
                {
                    notNormalized.Add(node);
                }
            }

            if (!notNormalized.Any())
            {
                return;
            }

            foreach (var node in notNormalized)
            {
                Children.Remove(node);
            }

            _contextWrapper.GetAvailableForMeProvider().RemoveObjectIds(notNormalized.Select(x => x.Id).ToList());
        }

        /// <summary>
        /// Intentionally empty; reloads here are driven only by the provider event.
        /// </summary>
        public override void ReloadChildren()
        {
        }

        public void CancelLoadChildren(IEnumerable<Guid> ids)
        {
            // Children added by earlier batches are kept; only the loading state ends.
            _behavior.OnCancelLoadChildren();
            IsLoading = false;
        }

        protected override bool GetIsVisible()
        {
            return _children.Any();
        }

        private void ClearChildren()
        {
            // Iterates a copy because Remove changes _children during the loop.
            foreach (var child in new List<NodeViewModel>(_children))
            {
                _children.Remove(child);
            }
        }

        private IList<NodeViewModel> FillChildren(IEnumerable<IObject> items)
        {
            var added = new List<NodeViewModel>();
            foreach (var item in items)
            {
                // An existing child matches when its NavigationId equals the object's Id.
                if (!_children.ToList().Exists(i => i.NavigationId == item.Id))
                {
                    var childNode = CreateNode(item);
                    _children.Add(childNode);
                    added.Add(childNode);
                }
            }
            // Raised because visibility depends on whether any children exist.
            NotifyOfPropertyChange("IsVisible");
            return added;
        }
    }
}
