/*
 * Request naming one file archive by its database and FileArchiveId. The response answers with a
 * single bool, CanDelete, carried at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveCanDeleteRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public System.Guid FileArchiveId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveCanDeleteResponse
    {
        [ProtoMember(1)]
        public bool CanDelete { get; set; }
    }
}
