/*
 * Creates a data provider listener from a context thread dispatcher and an existing listener.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal interface IDataProviderListenerFactory
    {
        IDataProviderListener Create(IContextThreadDispatcher dispatcher, IDataProviderListener listener);
    }
}
