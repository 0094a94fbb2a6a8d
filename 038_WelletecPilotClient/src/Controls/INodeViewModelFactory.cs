/*
 * Creates a node view model from an object, a view model context and view properties; it also
 * receives a node factory and a behavior factory as parameters.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    public interface INodeViewModelFactory
    {
        NodeViewModel Create(IObject obj,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties);
    }
}
