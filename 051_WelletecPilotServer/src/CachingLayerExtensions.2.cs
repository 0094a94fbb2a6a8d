/*
 * Reads the newest changeset through the caching layer, looking up its id first.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal static class CachingLayerExtensions
    {
        public static async Task<DChangeset> GetLastChangesetAsync(this ICachingLayer cachingLayer)
        {
            var id = await cachingLayer.RawReader.GetLastChangesetIdAsync();
            // An id of -1 means no changeset exists, which gives null; otherwise the range id..id
            // yields that one changeset.
            return id == -1L ? null : (await cachingLayer.GetChangesetsAsync(id, id)).FirstOrDefault();
        }
    }
}
