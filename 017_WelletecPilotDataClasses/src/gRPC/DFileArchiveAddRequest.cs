/*
 * Request and response for adding a file archive. The request carries the database, a
 * FileArchiveName and a FileArchiveRecord at tags 1 to 3, and the response returns a FileArchiveId
 * Guid.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchiveAddRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string FileArchiveName { get; set; }

        [ProtoMember(3)]
        public FileArchiveRecord FileArchive { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveAddResponse
    {
        [ProtoMember(1)]
        public System.Guid FileArchiveId { get; set; }
    }
}
