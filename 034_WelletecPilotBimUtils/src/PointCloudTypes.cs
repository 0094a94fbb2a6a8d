/*
 * Protobuf contract enum of point cloud file types: LAZ, LAS and E57.
 */
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    [ProtoContract]
    public enum PointCloudTypes
    {
        LAZ,
        LAS,
        E57
    }
}
