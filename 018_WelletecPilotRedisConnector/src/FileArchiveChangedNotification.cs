/*
 * Protobuf-serializable message for a changed file archive, carrying its id, its name and the full
 * FileArchiveRecord.
 */
using System;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class FileArchiveChangedNotification
    {
        [ProtoMember(1)]
        public Guid FileArchiveId { get; set; }

        [ProtoMember(2)]
        public FileArchiveRecord FaRecord { get; set; }

        [ProtoMember(3)]
        public string FileArchiveName { get; set; }
    }
}
