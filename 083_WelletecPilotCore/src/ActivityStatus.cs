/*
 * Protobuf-serializable activity states, numbered from 1, so zero matches no member.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum ActivityStatus
    {
        Active = 1,
        Vacation = 2,
        Dismissed = 3
    }
}
