/*
 * Declares storage for IFC solids keyed by element id, with reads by id, by id list, by type, or
 * as dimensions only; a separate string key-value store holds properties.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IIfcSolidStorage
    {
        /// <summary>
        /// Each solid is a list of byte arrays stored with its type, dimension values and
        /// placements.
        /// </summary>
        void StoreSolid(string elementId, IfcType type, IList<byte[]> solidList, double[] dimensions, IList<SolidStoragePlacementItem> placements);

        void RemoveSolid(string elementId);

        SolidStorageItem GetSolid(string id);

        IReadOnlyList<SolidStorageItem> GetSolids(IList<string> ids);

        IDictionary<string, SolidStorageItem> GetSolids();

        IDictionary<string, SolidStorageItem> GetSolids(IEnumerable<IfcType> types);

        IReadOnlyList<DimensionsSolidStorageItem> GetDimensions();

        IReadOnlyList<DimensionsSolidStorageItem> GetDimensions(IEnumerable<IfcType> types);

        void StoreProperty(string key, string value);

        string GetProperty(string key);
    }
}
