/*
 * Delete request that identifies one file archive by its database and its FileArchiveId Guid.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveDeleteRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public System.Guid FileArchiveId { get; set; }
    }
}
