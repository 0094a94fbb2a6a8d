/*
 * Receives a person's change to offline or online, identified by database name and person id.
 */
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Notifications
{
    public interface IPersonConnectionStateListener
    {
        void SetPersonOffline(string databaseName, int personId);
        void SetPersonOnline(string databaseName, int personId);
    }
}
