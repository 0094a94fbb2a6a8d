/*
 * Request naming a database and one FileArchiveId at tags 1 and 2, answered by a response contract
 * with no fields.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveWritableSetRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public System.Guid FileArchiveId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveWritableSetResponse
    {
    }
}
