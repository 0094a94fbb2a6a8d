/*
 * Chooses the favorites node view model for an object by its type, passing every constructor
 * argument through unchanged.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    class FavoritesNodeViewModelFactory : INodeViewModelFactory
    {
        public NodeViewModel Create(IObject obj, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
        {
            // The Id test runs first, so an object whose type Id is 1 gets the smart-folder node
            // even if its type name matches the shortcut name. Any other type falls through to the
            // plain node.
            if (obj.Type.Id == 1)
            {
                return new FavoritesSmartFolderNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
            }
            else if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
            {
                return new FavoritesShortcutNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
            }
            else
            {
                return new FavoritesNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
            }
        }
    }
}
