/*
 * Info request naming a database both as a DDatabaseRequest and as a DatabaseFullPath string. Its
 * response lists DFileArchiveRecordData entries, which start as an empty list rather than null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileArchivesInfoRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string DatabaseFullPath { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchivesInfoResponse
    {
        [ProtoMember(1)]
        public List<DFileArchiveRecordData> FileArchives{ get; set; } = new List<DFileArchiveRecordData>();
    }
}
