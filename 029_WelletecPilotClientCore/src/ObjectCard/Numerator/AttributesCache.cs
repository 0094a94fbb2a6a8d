/*
 * Finds a type's attribute by name through the repository and keeps each found attribute in one
 * static map for all callers. The whole map is dropped whenever the repository reports a different
 * metadata version.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Concurrent;
using System.Linq;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    public static class AttributesCache
    {
        static readonly ConcurrentDictionary<(int typeId, string attrName), INAttribute> _cache
            = new ConcurrentDictionary<(int, string), INAttribute>();
        
        private static long _metadataVersion;

        public static INAttribute GetAttribute(IProjectionsRepository repository,
            int typeId, string attrName)
        {
            var currentVersion = repository.GetMetadataVersion();
            
            // Any change of version, up or down, empties the map first, so attributes from earlier
            // metadata are never returned.
            if (currentVersion != _metadataVersion)
            {
                _cache.Clear();
                _metadataVersion = currentVersion;
            }
            
            if (_cache.TryGetValue((typeId, attrName), out var attr))
                return attr;

            var type = repository.GetType(typeId);
            if (type is null)
                return null;

            attr = type.Attributes.FirstOrDefault(x => x.Name == attrName);
            
            // Names not found are not stored, so each such call asks the repository again.
            if (attr is not null)
                _cache[(typeId, attrName)] = attr;

            return attr;
        }
    }
}
