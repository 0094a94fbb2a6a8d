/*
 * Placement arrays are protobuf-serialized as field 1; dimension entries pair an id with dimension
 * values.
 */
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    [ProtoContract]
    public class SolidStoragePlacementItem
    {
        [ProtoMember(1)]
        public double[] Placement { get; set; }
    }

    public class DimensionsSolidStorageItem
    {
        public string Id { get; set; }

        public double[] Dimensions { get; set; }
    }
}
