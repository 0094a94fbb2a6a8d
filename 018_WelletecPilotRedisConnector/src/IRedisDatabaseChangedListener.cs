using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Represents a subscriber for database change notifications
    /// </summary>
    public interface IRedisDatabaseChangedListener
    {
        ///<summary>
        ///Database renamed of detached
        ///</summary>
        void OnDatabaseRenamed(string oldName, string newName);

        ///<summary>
        ///Database renamed of detached
        ///</summary>
        void OnDatabaseDetached(string dbName);

        ///<summary>
        ///Database added onto the server
        ///</summary>
        void OnDatabaseAdded(string dbName, string connectionData, List<FileArchiveRecord> fileArchives, string indexPath);
    }
}
