/*
 * Declares a contract for locating BIM server directories, including a per-database directory
 * keyed by Guid, meshes and temp paths, plus a Version.
 */
namespace Welletec.Pilot.BimServer.ParserCore
{
    using System;

    public interface IBimPathManager
    {
        string GetBimServerDirectory();
        string GetBimServerDatabaseDirectory(Guid databaseId);
        string GetBimServerMeshesDirectory();
        Version GetVersion();
        string GetBimServerTempDirectory();
        string GetBimServerTempPath(string fileName);
    }
}
