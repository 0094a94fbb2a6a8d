/*
 * Protobuf-contract chat kinds with explicit values 0 to 5; Personal is the zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum ChatKind
    {
        Personal = 0,
        Group = 1,
        ObjectRelated = 2,
        Temp = 3,
        // Named by the desktop client (038).
        System = 4,
        TextAndReports = 5
    }
}
