/*
 * Builds a data-provider listener tied to a given context thread dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    interface IDataProviderListenerFactory
    {
        IDataProviderListener Create(IContextThreadDispatcher dispatcher, IDataProviderListener listener);
    }
}
