/*
 * Progress of a file archive check operation; NotStarted is the zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum FileArchiveCheckOperationState
    {
        NotStarted,
        Running,
        Completed,
        CompletedWithError,
    }
}
