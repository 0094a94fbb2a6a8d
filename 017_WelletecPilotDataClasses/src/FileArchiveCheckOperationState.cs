/*
 * Protobuf-contract progress states of an archive check, NotStarted being the zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum FileArchiveCheckOperationState
    {
        NotStarted,
        Running,
        Completed,
        CompletedWithError,
        Break
    }
}
