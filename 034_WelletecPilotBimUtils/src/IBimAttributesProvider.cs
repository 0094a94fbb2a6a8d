/*
 * Exposes a model's attributes by name and accepts new ones. It also accepts geographic data, a
 * virtual origin, a local-origin compensation shift and a scale.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils
{
    public interface IBimAttributesProvider
    {
        IReadOnlyDictionary<string, DValue> GetAttributes();

        void AddAttribute(string name, DValue value);

        void SetGeoData(GeoData geoData);

        void SetVirtualOrigin(VirtualOrigin virtualOrigin);

        void SetLocalOriginCompensation(Vector3d shift);

        void SetScale(double scale);
    }
}
