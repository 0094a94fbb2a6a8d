/*
 * Node factory that keeps the base creation logic and replaces only the shortcut case. Shortcuts
 * built for the navigation tree are therefore NavigationTreeShortcutNodeViewModel instances and
 * get its extra visibility check.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    class NavigationTreeNodeViewModelFactory : NodeViewModelFactory
    {
        protected override ShortcutNodeViewModel CreateShortcutNodeViewModel(IObject storageShortcutItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
        {
            return new NavigationTreeShortcutNodeViewModel(storageShortcutItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
        }
    }
}
