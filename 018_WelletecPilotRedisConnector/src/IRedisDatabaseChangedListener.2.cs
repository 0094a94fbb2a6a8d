/*
 * Callback contract for a database rename, from old name to new name, and for a database detach.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisDatabaseChangedListener
    {
        void OnDatabaseRenamed(string oldName, string newName);
        void OnDatabaseDetached(string dbName);
    }
}
