/*
 * Implements IDraftSearcher with members that do nothing. Updates, removals and geometry requests
 * are ignored, the response object is never called, and Connect reports an empty string.
 */
using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.Core.Search
{
    public class NullDraftSeacher : IDraftSearcher
    {
        public void SearchUpdate(System.Guid objectId, DFile file)
        {
        }

        public void SearchRemove(System.Guid objectId)
        {
        }

        public void SearchRequest(DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response)
        {
        }

        public string Connect()
        {
            return string.Empty;
        }

        public void Disconnect()
        {
        }

        public void RemoveDatabase()
        {
        }

        public void Dispose()
        {
        }
    }
}
