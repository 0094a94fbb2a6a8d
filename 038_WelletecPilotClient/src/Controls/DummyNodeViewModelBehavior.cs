/*
 * Supplies a node behavior that does nothing. The nested factory ignores the node it is given and
 * returns a fresh no-op instance for each call. Because the constructor is private, the static
 * Factory field is the only way to obtain one.
 */
using Welletec.Pilot.Theme.Controls;
namespace Welletec.Pilot.Client.Controls
{
    internal class DummyNodeViewModelBehavior : INodeViewModelBehavior
    {
        public static readonly INodeViewModelBehaviorFactory Factory = new DummyNodeViewModelBehaviorFactory();

        private DummyNodeViewModelBehavior()
        {

        }

        public void OnCancelLoadChildren()
        {
            
        }

        public void OnNotificationMessageTimerTick()
        {
            
        }

        #region Factory

        private class DummyNodeViewModelBehaviorFactory : INodeViewModelBehaviorFactory
        {
            public INodeViewModelBehavior Create(NodeViewModel node)
            {
                return new DummyNodeViewModelBehavior();
            }
        }

        #endregion
    }
}
