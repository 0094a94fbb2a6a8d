/*
 * Gathers named DValue attributes in one dictionary; geo data, virtual origin and origin
 * compensation are stored as JSON strings made by Newtonsoft, while scale is stored as a plain
 * number.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    using Newtonsoft.Json;

    public abstract class BimAttributesProvider : IBimAttributesProvider
    {
        private readonly Dictionary<string, DValue> _attributes = new Dictionary<string, DValue>();

        /// <summary>
        /// Indexer assignment lets a repeated name overwrite the earlier value rather than throw.
        /// </summary>
        public void AddAttribute(string name, DValue value) => _attributes[name] = value;

        public void SetGeoData(GeoData geoData) => AddAttribute("geoData", JsonConvert.SerializeObject(geoData));

        public void SetVirtualOrigin(VirtualOrigin virtualOrigin) =>
            AddAttribute("virtualOrigin", JsonConvert.SerializeObject(virtualOrigin));

        public void SetLocalOriginCompensation(Vector3d shift) =>
            AddAttribute("localOriginCompensation", JsonConvert.SerializeObject(shift));

        public void SetScale(double scale) => AddAttribute("bim_scaling", scale);

        /// <summary>
        /// Hands out the live dictionary, so attributes added later show through to whoever holds
        /// it.
        /// </summary>
        public IReadOnlyDictionary<string, DValue> GetAttributes() => _attributes;
    }
}
