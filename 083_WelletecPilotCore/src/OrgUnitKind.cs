/*
 * Byte-sized protobuf-serialized kinds of organisational unit: a department, a position or a
 * group.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum OrgUnitKind : byte
    {
        Department = 0,
        Position = 1,
        Group = 2
    }
}
