/*
 * Answers inheritable-access queries by passing each objectId to the caching layer's
 * TryGetCachedInheritableAccess and returning its result. The constructor rejects a null caching
 * layer.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server;

internal sealed class CachingLayerAccessLookup : IInheritableAccessLookup
{
    private readonly ICachingLayer _cachingLayer;
    public CachingLayerAccessLookup(ICachingLayer cachingLayer)
    {
        _cachingLayer = cachingLayer ?? throw new ArgumentNullException(nameof(cachingLayer));
    }

    public bool TryGetInheritableAccess(Guid objectId, out IReadOnlyList<AccessRecord> records)
    {
        return _cachingLayer.TryGetCachedInheritableAccess(objectId, out records);
    }
}
