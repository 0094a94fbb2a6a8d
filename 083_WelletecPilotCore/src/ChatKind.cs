using ProtoBuf;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Passed through protobuf as plain integers.
    /// </summary>
    [ProtoContract(EnumPassthru = true)]
    public enum ChatKind
    {
        Personal,
        Group
    }
}
