/*
 * A contract for handing in the receivers of server callbacks, messages and connection-lost
 * notices, one registration method for each kind.
 */
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    public interface ICallbackRegistration
    {
        void RegisterServerCallback(IServerCallback callback);
        void RegisterMessagesCallback(IMessageCallback callback);
        void RegisterConnectionLostListener(IConnectionLostListener listener);
    }
}
