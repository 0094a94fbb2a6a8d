/*
 * Looks up a database, its path and its message database by name, and gives access to the file
 * archive and database configurations.
 */
namespace Welletec.Pilot.Server
{
    public interface IDatabaseProvider
    {
        IDatabase GetDatabase(string databaseName);
        string GetDatabasePath(string databaseName);
        IMessageDatabase GetMessageDatabase(string databaseName);
        IFileArchiveConfiguration GetFileArchiveConfiguration();
        IDatabasesConfiguration GetConfiguration();
    }
}
