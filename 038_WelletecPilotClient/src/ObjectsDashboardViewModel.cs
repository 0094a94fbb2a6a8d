/*
 * Shows a dashboard node whose children are the objects whose ids a history provider returns. At
 * construction, and again each time the provider raises ObjectsIdsChanged, ReloadChildren empties
 * the children and hands the id list to a loader running at minimum priority. The loader reports
 * back through ChildrenLoaded, which may arrive more than once, or through CancelLoadChildren.
 * IsLoading tracks that exchange. Assigning SelectedDashboardItem navigates to the chosen node's
 * NavigationId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client
{
    class ObjectsDashboardViewModel : NodeViewModel, IChildrenLoaderListener
    {
        private readonly IDashboardHistoryProvider _dashboardHistoryProvider;
        private readonly TreeNodesCollection<NodeViewModel> _children;
        private readonly NodeViewModelChildrenLoader _childrenLoader;
        private readonly IDashboardNavigation _dashboardNavigation;

        public ObjectsDashboardViewModel(IViewModelContext viewModelContext,
            IDashboardHistoryProvider dashboardHistoryProvider,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            IDashboardNavigation dashboardNavigation) : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _dashboardHistoryProvider = dashboardHistoryProvider;
            _dashboardNavigation = dashboardNavigation;

            _children = new TreeNodesCollection<NodeViewModel>(this);
            var listener = _contextWrapper.GetConnectionListener(viewModelContext.DialogService.UiThreadDispatcher);
            // The view model passes itself as the loader's listener, so loaded batches and
            // cancellations come back through ChildrenLoaded and CancelLoadChildren.
            _childrenLoader = new NodeViewModelChildrenLoader(_contextWrapper.GetRepository(), viewModelContext.DialogService.UiThreadDispatcher, this, listener, OperationPriority.Min);

            // Any change to the provider's ids triggers a full reload rather than an incremental
            // update.
            _dashboardHistoryProvider.ObjectsIdsChanged += (o, e) => ReloadChildren();

            ReloadChildren();
        }

        public NodeViewModel SelectedDashboardItem
        {
            // The property is write-only. A null assignment, such as a cleared selection, causes
            // no navigation.
            set
            {
                if(value != null)
                    _dashboardNavigation.Navigate(value.NavigationId);
            }
        }

        public override string Title { get; }
        public override ImageSource Icon { get; set; }
        public override bool CanIncludeChildObjects { get; }
        public override ITreeNodesCollection<NodeViewModel> Children => _children;
        public override void ReloadChildren()
        {
            // Children are hidden and cleared before the new ids are read, so stale nodes never
            // stay next to newly loaded ones.
            ShowChildren = false;
            ClearChildren();
            var idCollection = _dashboardHistoryProvider.GetObjectsIds().ToList();

            // With no ids, the node stays empty and no load is started.
            if (!idCollection.Any())
                return;

            IsLoading = true;
            _childrenLoader.LoadChildren(idCollection);
        }
        public override Guid NavigationId { get; }
        public override bool HasChildren { get; }

        private void ClearChildren()
        {
            // Removal runs over a copy because removing items from the collection being enumerated
            // would break the enumeration.
            foreach (var child in new List<NodeViewModel>(_children))
                _children.Remove(child);
        }

        public void ChildrenLoaded(IEnumerable<ProjectionsRepository.IObject> childObjects, bool allLoaded)
        {
            FillChildren(childObjects);
            // When allLoaded is false, IsLoading stays true because more batches are expected.
            IsLoading = !allLoaded;
        }

        public void CancelLoadChildren(IEnumerable<Guid> ids)
        {
            // Cancellation ends the loading state whatever ids were pending.
            _behavior.OnCancelLoadChildren();
            IsLoading = false;
        }

        private void FillChildren(IEnumerable<ProjectionsRepository.IObject> items)
        {
            foreach (var item in items)
            {
                // An id that is already present is skipped. For example, if one batch holds ids A
                // and B and the next holds B and C, only C is added from the second batch.
                var exist = _children.ToList().Exists(i => i.NavigationId == item.Id);
                if (!exist)
                {
                    var newNode = CreateNode(item);
                    _children.Add(newNode);
                }
            }

            // Raised so that bindings re-read IsVisible after the set of children changes.
            NotifyOfPropertyChange("IsVisible");
        }
    }
}
