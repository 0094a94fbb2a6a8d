using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum LockState
    {
        /// <summary>
        /// None = 0 is the default, ahead of Requested and Accepted.
        /// </summary>
        None,
        /// <summary>
        /// Ownership of the editing is requested
        /// </summary>
        Requested,
        /// <summary>
        /// Ownership of editing process is accepted
        /// </summary>
        Accepted
    }
}
