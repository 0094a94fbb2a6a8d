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
        LockAccepted = 5
    }
}
