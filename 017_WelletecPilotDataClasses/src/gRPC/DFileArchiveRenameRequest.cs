/*
 * Rename request that targets one file archive by its database and FileArchiveId and supplies
 * NewName at tag 3. The response has no fields.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveRenameRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public System.Guid FileArchiveId { get; set; }

        [ProtoMember(3)]
        public string NewName { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveRenameResponse
    {
    }
}
