/*
 * Declares a pool of client callbacks registered under database, login and person id, removable by
 * callback, database or login, and notified of changesets with the sender named.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IPersistentCallbackPool
    {
        void RegisterCallback(string database, string login, int personId, IServerCallback callback);

        void UnregisterCallback(IServerCallback callback);
        void UnregisterCallback(string database);
        void UnregisterCallbackLogin(string login);

        void NotifyChangeset(string database, int personId, DNotificationChangeset changeset, IServerCallback sender);
    }
}
