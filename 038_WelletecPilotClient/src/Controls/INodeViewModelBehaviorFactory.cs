/*
 * Creates one behavior for a given node view model.
 */
namespace Welletec.Pilot.Client.Controls
{
    public interface INodeViewModelBehaviorFactory
    {
        INodeViewModelBehavior Create(NodeViewModel node);
    }
}
