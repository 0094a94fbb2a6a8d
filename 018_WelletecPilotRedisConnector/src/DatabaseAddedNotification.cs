/*
 * Protobuf-serializable message announcing an added database by name, with its connection data,
 * index path and file archive records, which serialize as repeated field 3.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector
{
    [ProtoContract]
    public class DatabaseAddedNotification
    {
        [ProtoMember(1)]
        public string DbName { get; set; }

        [ProtoMember(2)]
        public string ConnectionData { get; set; }

        [ProtoMember(3)]
        public List<FileArchiveRecord> FileArchives { get; set; }

        [ProtoMember(4)]
        public string IndexPath { get; set; }
    }
}
