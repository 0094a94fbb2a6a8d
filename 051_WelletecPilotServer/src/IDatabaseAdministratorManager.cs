/*
 * Administrative operations on the server's databases: listing info, creating, adding from a path
 * with archive records or from a request object, detaching, renaming, changing state, locating the
 * file and triggering indexing. Creating and adding are asynchronous; the other operations are
 * synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseAdministratorManager
    {
        List<AdminDatabaseInfo> GetDatabaseInfoList();
        Task CreateDatabaseAsync(string databaseName, string databaseDirectory, FileArchiveRecord faFolder);
        Task AddDatabaseAsync(string databaseName, string databaseFullPath, List<FileArchiveRecord> faRecords);
        Task AddDatabaseAsync(AddDatabaseRequest addDatabaseRequest);
        void DetachDatabase(string databaseName);
        void SetDatabaseState(string databaseName, DatabaseState state);
        string GetDatabaseFile(string databaseName);
        void RenameDatabase(string oldName, string newName);
        void DetachAsNewDatabase(string databaseName);
        void IndexDatabase(string databaseName);
    }
}
