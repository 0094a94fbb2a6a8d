/*
 * Protobuf-serializable lifecycle states of a database, numbered from 1, so zero matches no state.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum DatabaseState
    {
        Launched = 1,
        Stopped = 2,
        Broken = 3,
        MarkedForDeletion = 4,
        Importing = 5,
        Updating = 6,
        Indexing = 7,
    }
}
