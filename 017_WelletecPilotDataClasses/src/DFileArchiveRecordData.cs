/*
 * Protobuf description of one file archive record: its id, name, creation date and whether it can
 * be written to, serving as its own DTO.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DFileArchiveRecordData : INFileArchiveRecordData, IProvideDto<DFileArchiveRecordData>
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public DateTime CreationDate { get; set; }

        [ProtoMember(4)]
        public bool IsWritable { get; set; }

        public DFileArchiveRecordData Dto => this;
    }
}
