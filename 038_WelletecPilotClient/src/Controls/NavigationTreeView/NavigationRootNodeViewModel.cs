/*
 * Provides an invisible top-level node whose children are held in a plain, unsorted collection and
 * managed entirely from outside. It does no loading of its own, and it always reports having
 * children.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public class NavigationRootNodeViewModel : NodeViewModel
    {
        /// <summary>
        /// Generated anew in each process, so unlike FavoritesNavigationId it does not match
        /// between runs.
        /// </summary>
        public static Guid NavigationTreeRootId = Guid.NewGuid();

        private readonly TreeNodesCollectionBase<NodeViewModel> _children;

        public NavigationRootNodeViewModel(IViewModelContext viewModelContext, 
            INodeViewModelFactory nodeFactory, 
            INodeViewModelBehaviorFactory behaviorFactory, 
            ObjectsViewProperties viewProperties)
            : base(viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _children = new TreeNodesCollection<NodeViewModel>(this);
        }

        #region Overrides of NodeViewModel

        public override bool IsRoot => true;

        public override string Title => "root";

        public override bool CanIncludeChildObjects => true;

        public override ITreeNodesCollection<NodeViewModel> Children => _children;

        /// <summary>
        /// Deliberately empty: this node has no source to reload from.
        /// </summary>
        public override void ReloadChildren()
        {
        }

        public override Guid NavigationId => NavigationTreeRootId;

        public override ImageSource Icon { get => null; set { } }

        /// <summary>
        /// Reported as true regardless of how many children the collection holds.
        /// </summary>
        public override bool HasChildren => true;

        #endregion
    }
}
