/*
 * Protobuf-serializable chat kind, personal or group; Personal is the zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum ChatKind
    {
        Personal,
        Group
    }
}
