/*
 * Node view model for dashboard object nodes that adds no behavior of its own. Both constructors
 * pass their arguments straight to ObjectNodeViewModel.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    internal class ObjectDashboardNodeViewModel : ObjectNodeViewModel
    {
        public ObjectDashboardNodeViewModel(IObject storageItem,
           IViewModelContext viewModelContext,
           INodeViewModelFactory nodeFactory,
           INodeViewModelBehaviorFactory behaviorFactory,
           ObjectsViewProperties viewProperties,
           NodeViewModel realNode = null)
          : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, realNode)
        {
        }
        /// <summary>
        /// This constructor takes an existing object node instead of the storage item and its
        /// context. As in the other constructor, realNode is optional.
        /// </summary>
        public ObjectDashboardNodeViewModel(ObjectNodeViewModel node, NodeViewModel realNode = null)
            :
            base(node, realNode)
        {
        }
    }
}
