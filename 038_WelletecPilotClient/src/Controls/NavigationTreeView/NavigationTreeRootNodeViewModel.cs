/*
 * Wraps a stored object as a tree node shown with the home icon. It passes null as the last base
 * argument and is not treated as the tree root.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Controls.NavigationTreeView
{
    public class NavigationTreeRootNodeViewModel : ObjectNodeViewModel
    {
        public NavigationTreeRootNodeViewModel(IObject storageItem, IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties) : 
            base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null)
        {
        }

        public override ImageSource Icon => Icons.Instance.HomeIcon;

        public override bool IsRoot => false;
    }
}
