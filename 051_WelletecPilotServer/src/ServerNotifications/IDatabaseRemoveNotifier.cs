/*
 * Single call signalling that the named database has been removed.
 */
namespace Welletec.Pilot.Server.ServerNotifications
{
    public interface IDatabaseRemoveNotifier
    {
        void NotifyDatabaseRemoved(string databaseName);
    }
}
