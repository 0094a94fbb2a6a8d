/*
 * Protobuf-contract database states numbered implicitly from Unknown at 0 through Resetted at 14,
 * so inserting a member shifts every later value.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum DatabaseState
    {
        Unknown,
        Launched,
        Stopped,
        Broken,
        MarkedForDeletion,
        Importing,
        Updating,
        Indexing,
        Initializing,
        AdminLaunched,
        Loaded,
        NodeBlocked,
        RunningCommand,
        OfflineMaintenance,
        Resetted
    }
}
