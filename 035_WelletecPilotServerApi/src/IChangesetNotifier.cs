/*
 * Contract for delivering a notification changeset to one person, identified by id, within a named
 * database.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api
{
    public interface IChangesetNotifier
    {
        void Notify(string databaseName, int personId, DNotificationChangeset changeset);
    }
}
