/*
 * Protobuf contract enum listing other 3D model formats, ending with Other3DModel.
 */
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    [ProtoContract]
    public enum Other3DModelTypes
    {
        ACIS,
        IGES,
        JT,
        Parasolid,
        STEP,
        VRML,
        GRDECL,
        C3D,
        STL,
        Other3DModel
    }
}
