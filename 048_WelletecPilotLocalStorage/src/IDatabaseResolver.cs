/*
 * Turns server and person URLs into a database Guid and an integer person id. From those values
 * plus a username it builds database and file-storage paths, and Initialized reports the resolved
 * values.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface IDatabaseResolver
    {
        Guid GetDatabaseId(string url);
        int GetPersonId(string personUrl);
        string CreateDatabasePath(Guid databaseId, string username, int personId);
        string CreateFileStorageDatabasePath(Guid databaseId, string username, int personId);
        void Initialized(string serverUrl, Guid databaseId, string personUrl, int personId);
    }
}
