/*
 * Node view models for entries in a favorites list: plain objects, shortcuts, and objects shown
 * with the smart-folder icon. All three report that they are not navigation targets and carry a
 * settable Index through IFavoritesNodeViewModel. The plain and shortcut nodes also report no
 * children, so the tree treats them as leaves. FavoritesNodeViewModelFactory picks which of the
 * three to build for a given object.
 */
using System;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public class FavoritesNodeViewModel : ObjectNodeViewModel, IFavoritesNodeViewModel
    {
        /// <summary>
        /// Filter built once per node from the stored item's GetRepository and reused on every read
        /// of DisplayChildrenCount.
        /// </summary>
        private readonly ListViewTypeFilter _filter;

        public FavoritesNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null)
        {
            _filter = new ListViewTypeFilter(storageItem.GetRepository);
        }

        public override bool IsNavigationTarget
        {
            get { return false; }
        }

        public override string DisplayChildrenCount
        {
            get
            {
                // Recounted on every read by enumerating the item's children through the filter.
                // For example, five children of which three pass gives "3", and zero gives an
                // empty string so the label is blank. Invariant culture keeps the digits free of
                // locale formatting.
                int childrenCount = StorageItem.Children.Filter(_filter).Count();
                if (childrenCount == 0)
                    return string.Empty;
                return childrenCount.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reports no children even when DisplayChildrenCount is non-zero, so the node stays a leaf
        /// while the count still reflects the filtered children.
        /// </summary>
        public override bool HasChildren
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "Favorites: " + base.ToString();
        }

        public int Index { get; set; }
    }

    public class FavoritesShortcutNodeViewModel : ShortcutNodeViewModel, IFavoritesNodeViewModel
    {
        public FavoritesShortcutNodeViewModel(IObject storageShortcutItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : base(storageShortcutItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
        }

        public override bool HasChildren
        {
            get { return false; }
        }

        public override bool IsNavigationTarget
        {
            get { return false; }
        }

        public int Index { get; set; }
    }

    public class FavoritesSmartFolderNodeViewModel : ObjectNodeViewModel, IFavoritesNodeViewModel
    {
        public FavoritesSmartFolderNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null)
        {
        }

        public override System.Windows.Media.ImageSource Icon
        {
            get { return Client.Tools.TypeIconConverter.SmartFolderIcon; }
        }

        public override bool IsNavigationTarget
        {
            get { return false; }
        }

        public int Index { get; set; }
    }
}
