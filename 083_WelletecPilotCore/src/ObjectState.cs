/*
 * Byte-sized protobuf-serialized object states covering the live, recycled, deleted, frozen and
 * lock stages.
 */
namespace Welletec.Pilot.Core
{
    using ProtoBuf;

    [ProtoContract]
    public enum ObjectState : byte
    {
        Alive = 0,
        InRecycleBin = 1,
        DeletedPermanently = 2,
        Frozen = 3,
        LockRequested = 4,
        LockAccepted = 5
    }
}
