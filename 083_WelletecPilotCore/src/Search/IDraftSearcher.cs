/*
 * Defines a disposable contract for updating, removing and querying entries keyed by object id,
 * with connect, disconnect and database-removal calls, plus two negative error codes.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public enum ExternalSearcherErrorCode
    {
        NotResponding = -1,
        NotInstalled = -2
    }

    public interface IDraftSearcher : IDisposable
    {
        void SearchUpdate(Guid objectId, DFile file);
        void SearchRemove(Guid objectId);
        void SearchRequest(DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response);

        string Connect();
        void Disconnect();
        void RemoveDatabase();
    }
}
