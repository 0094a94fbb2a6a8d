/*
 * Protobuf-serialized relation kinds that start at 1, so the default value 0 names no member.
 */
namespace Welletec.Pilot.Core
{
    using ProtoBuf;

    [ProtoContract]
    public enum RelationType
    {
        SourceFiles = 1,
        TaskInitiatorAttachments = 2,
        TaskExecutorAttachments = 3,
        MessageAttachments = 4,
        Custom = 5
    }
}
