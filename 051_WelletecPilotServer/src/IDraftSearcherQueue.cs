/*
 * Commands for the shared search service, each naming its database by a string id. Implementations
 * may queue the work. Connect returns a status string, or null.
 */
using System;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal interface IDraftSearcherQueue : IDisposable
    {
        void CreataDatabase(string databaseName, string databaseFolder);
        void SearchUpdate(string databaseId, Guid objectId, string filename, string fileExt);
        void SearchRemove(string databaseId, Guid objectId);
        void SearchRequest(string databaseId, DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response);
        void RemoveDatabase(string databaseId);
        void DisconnectDatabase(string databaseId);
        string Connect(string databaseId);
    }
}
