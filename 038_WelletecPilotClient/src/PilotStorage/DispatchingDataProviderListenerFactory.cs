/*
 * Factory that wraps the given data provider listener in a DispatchingDataProviderListener bound
 * to the supplied context thread dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.PilotStorage
{
    class DispatchingDataProviderListenerFactory : IDataProviderListenerFactory
    {
        public IDataProviderListener Create(IContextThreadDispatcher dispatcher, IDataProviderListener listener)
        {
            return new DispatchingDataProviderListener(dispatcher, listener);
        }
    }
}
