/*
 * Protobuf-serialized search kinds, with Custom as 0 and thus the enum default, followed by
 * recycle bin searches, task filter searches and file content search.
 */
namespace Welletec.Pilot.Core
{
    using ProtoBuf;

    [ProtoContract]
    public enum SearchKind
    {
        Custom = 0,
        RecycleBin = 1,
        PilotStorageRecycleBin = 2,
        AllTasks = 3,
        ActualTasks = 4,
        AssignedTasks = 5,
        ReceivedTasks = 6,
        OutdatedTasks = 7,
        CompletedTasks = 8,
        RevokedTasks = 9,
        AuditorTasks = 10,
        FileContent = 11,
    }
}
