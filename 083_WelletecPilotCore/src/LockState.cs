/*
 * Protobuf-serialized lock progress of none, requested and accepted, sent as numbers, so those
 * values must stay fixed.
 */
namespace Welletec.Pilot.Core
{
    using ProtoBuf;

    [ProtoContract]
    public enum LockState
    {
        None = 0,
        Requested = 1,
        Accepted = 2
    }
}
