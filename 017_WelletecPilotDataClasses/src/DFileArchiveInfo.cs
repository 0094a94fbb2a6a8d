/*
 * Protobuf-net contract for one file archive: folder, writability, id, verification status, free
 * space and archive type, each bound to a fixed wire tag.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DFileArchiveInfo
    {
        [ProtoMember(1)]
        public string Folder { get; set; }

        [ProtoMember(2)]
        public bool IsWritable { get; set; }

        [ProtoMember(3)]
        public Guid Id { get; set; }

        [ProtoMember(4)]
        public Verification Status { get; set; }

        [ProtoMember(5)]
        public long FreeSpace { get; set; }

        [ProtoMember(6)]
        public FileArchiveTypeEnum FileArchiveType { get; set; }
    }
}
