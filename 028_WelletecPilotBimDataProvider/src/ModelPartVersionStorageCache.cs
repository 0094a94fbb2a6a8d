/*
 * Holds the lookup data built for one model part version: present ids, deleted ids, and a map from
 * parent id to child ids. In that map, Guid.Empty keys the root. The given collections are stored
 * as they are, not copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Bim.DataProvider
{
    class ModelPartVersionStorageCache
    {
        private readonly HashSet<Guid> _elements;
        private readonly HashSet<Guid> _deletedElements;
        private readonly Dictionary<Guid, List<Guid>> _relationsMap;

        public ModelPartVersionStorageCache(HashSet<Guid> elements, HashSet<Guid> deletedElements, Dictionary<Guid, List<Guid>> relationsMap)
        {
            _elements = elements;
            _deletedElements = deletedElements;
            _relationsMap = relationsMap;
        }

        public bool HasElement(Guid id) => _elements.Contains(id);

        public bool IsElementDeleted(Guid id) => _deletedElements.Contains(id);

        /// <summary>
        /// Single throws if the Guid.Empty entry lists no id or more than one, so that entry must
        /// hold exactly one root.
        /// </summary>
        public Guid? GetRootElementId() => _relationsMap.TryGetValue(Guid.Empty, out var ids) ? ids.Single() : null;

        /// <summary>
        /// An unknown parent gives an empty sequence, never null.
        /// </summary>
        public IEnumerable<Guid> GetChildElementsIds(Guid parentId) => _relationsMap.TryGetValue(parentId, out var ids) ? ids : Enumerable.Empty<Guid>();

    }
}
