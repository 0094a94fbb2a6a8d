/*
 * Wraps metadata with a lookup of its types by Id, so type lookups do not scan the type list.
 * AsCached maps null to null, and GetType returns null for an unknown id.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Automation
{
    public class CachedMetadata
    {
        private readonly INMetadata _metadata;
        private readonly IReadOnlyDictionary<int, INType> _typesById;

        public static CachedMetadata AsCached(INMetadata metadata)
        {
            return metadata == null ? null : new CachedMetadata(metadata);
        }

        private CachedMetadata(INMetadata metadata)
        {
            _metadata = metadata;
            // ToDictionary throws if two types share an Id.
            _typesById = _metadata.Types.ToDictionary(x => x.Id);
        }

        public INMetadata Metadata => _metadata;

        public INType GetType(int id)
        {
            return _typesById.TryGetValue(id, out var type) ? type : null;
        }
    }
}
