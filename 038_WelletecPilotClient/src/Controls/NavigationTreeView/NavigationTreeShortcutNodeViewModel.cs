/*
 * Shortcut node for the navigation tree whose visibility also depends on the type of the object
 * the shortcut points to.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public class NavigationTreeShortcutNodeViewModel : ShortcutNodeViewModel
    {
        public NavigationTreeShortcutNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
        }

        protected override bool GetIsVisible()
        {
            // Short-circuit: the type filter is consulted only when the base view model already
            // reports the node as visible.
            return base.GetIsVisible() && NavigationTreeViewTypeFilter.IsVisibleAsShortcutInNavigationTree(RealNodeViewModel.Type);
        }
    }
}
