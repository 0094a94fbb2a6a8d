/*
 * Declares the contract for feeding an element's property sets into a search index, and for
 * disposing of it once indexing ends.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Tools;

namespace Welletec.Pilot.Bim.Search.Indexer {
    public interface IModelPartSearchIndexer : IDisposable
    {
        void IndexProperties(Guid elementId, IReadOnlyCollection<ElementPropertySet> properties, IIfcPropertiesTypesCache propertiesTypesCache = null);
    }
}
