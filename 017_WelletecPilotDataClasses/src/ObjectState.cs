using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Byte values are explicit, and Alive = 0 is the default state.
    /// </summary>
    [ProtoContract]
    public enum ObjectState : byte
    {
        Alive = 0,
        InRecycleBin = 1,
        DeletedPermanently = 2,
        Frozen = 3,
        LockRequested = 4,
        LockAccepted = 5,

        // Older names read by the client's local storage: the first three name the states above;
        // the lock views are the client's own and never come from the server.
        Freezed = Frozen,
        Deleted = InRecycleBin,
        PermanentlyDeleted = DeletedPermanently,
        LockedToMe = 6,
        LockedToOther = 7
    }
}
