/*
 * Implements the factory by wrapping the given listener in a DispatchingDataProviderListener bound
 * to the given dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    class DispatchingDataProviderListenerFactory : IDataProviderListenerFactory
    {
        public IDataProviderListener Create(IContextThreadDispatcher dispatcher, IDataProviderListener listener)
        {
            return new DispatchingDataProviderListener(dispatcher, listener);
        }
    }
}
