/*
 * Contract for a pool that keeps message callbacks per database and person, and passes each new
 * message on, together with its sender.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public interface IMessageCallbackPool
    {
        void RegisterCallback(string database, int personId, IMessageCallback callback);
        void UnregisterCallback(IMessageCallback callback);
        void NotifyMessage(string databaseName, DMessage message, IMessageCallback sender);
    }
}
