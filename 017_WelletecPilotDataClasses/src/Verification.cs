/*
 * Protobuf contract enum numbered implicitly 0 to 3, so reordering members changes serialized
 * values.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum Verification
    {
        Valid,

        FolderNotFound,

        WriteAccessForbidden,

        StructureIsSuspicious
    }
}
