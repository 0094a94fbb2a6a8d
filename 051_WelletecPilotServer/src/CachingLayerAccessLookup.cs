/*
 * Serves inheritable access records from the caching layer's cache only, with no loading. Each
 * lookup goes straight to the layer's cached-access query.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    internal sealed class CachingLayerAccessLookup : IInheritableAccessLookup
    {
        private readonly ICachingLayer _cachingLayer;

        public CachingLayerAccessLookup(ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer ?? throw new ArgumentNullException(nameof(cachingLayer));
        }

        /// <summary>
        /// Returns false when the caching layer holds no cached entry for objectId.
        /// </summary>
        public bool TryGetInheritableAccess(Guid objectId, out IReadOnlyList<AccessRecord> records)
        {
            return _cachingLayer.TryGetCachedInheritableAccess(objectId, out records);
        }
    }
}
