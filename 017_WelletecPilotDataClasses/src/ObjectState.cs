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

        // The client's own lock views (locked by this person or by another), read by its change
        // parser; they never come from the server.
        LockedToMe = 6,
        LockedToOther = 7,

        // States the BIM viewer (041) reads; never sent by this server.
        Excluded = 8,
        Revised = 9,

        // The BIM viewer's states of an object whose storage or file could not be read; they
        // never come from the server.
        StorageError = 10,
        FileNotFound = 11
    }
}
