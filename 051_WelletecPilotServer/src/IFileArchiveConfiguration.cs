/*
 * Supplies the file archive for a database name, either from a storage pool with an optional Redis
 * manager or from a cache. It can also delete a database's entry.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IFileArchiveConfiguration
    {
        IFileArchiveAsync GetFileArchive(string databaseName, IServerStoragePool serverStorage, IRedisDatabaseManager redisManager = null);
        IFileArchiveAsync GetCachedFileArchive(string databaseName);
        void DeleteDatabase(string databaseName);
    }
}
