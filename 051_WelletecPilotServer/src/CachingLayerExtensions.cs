/*
 * Fetches the newest changeset by first reading the last changeset id from the raw reader,
 * returning null when there is none.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    static class CachingLayerExtensions
    {
        public static async Task<DChangeset> GetLastChangesetAsync(this ICachingLayer cachingLayer)
        {
            var lastId = await cachingLayer.RawReader.GetLastChangesetIdAsync();
            // -1 marks that no changeset exists yet.
            if (lastId == -1L)
                return null;
            
            var result = await cachingLayer.GetChangesetsAsync(lastId, lastId);
            return result.FirstOrDefault();
        }
    }
}
