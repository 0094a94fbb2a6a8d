/*
 * Remembers a pair of optional numbers for each object id and hands it back on request. Entries
 * live only in this instance's memory and are never removed.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Services.BarcodeSearchService
{
    class BarcodeSearchService : IBarcodeSearchService
    {
        private readonly Dictionary<Guid, Tuple<long?, short?>> _objectsVersions;

        public BarcodeSearchService()
        {
            _objectsVersions = new Dictionary<Guid, Tuple<long?, short?>>();
        }

        public Tuple<long?, short?> GetSearchSelectedVersion(Guid objectId)
        {
            // TryGetValue leaves version null for an id that was never set, so callers get null
            // rather than an exception.
            _objectsVersions.TryGetValue(objectId, out Tuple<long?, short?> version);
            return version;
        }

        public void SetSearchSelectedVersion(Guid objectId, Tuple<long?, short?> version)
        {
            // Indexer assignment overwrites any earlier pair for the same id, and a null pair is
            // stored as is.
            _objectsVersions[objectId] = version;
        }
    }
}
