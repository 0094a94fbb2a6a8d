/*
 * Protobuf contract for one extended-log entry, stored as the args blob of a row in the changes
 * table of LogWriter.
 */
using System.Collections.Generic;
using ProtoBuf;
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExtendedLog
{
    [ProtoContract]
    public class LogEvent
    {
        /// <summary>
        /// Member numbers identify fields in the serialized bytes, so changing them makes rows
        /// already written read back wrong.
        /// </summary>
        [ProtoMember(1)]
        public int PersonId { get; set; }

        [ProtoMember(2)]
        public int PositionId { get; set; }

        [ProtoMember(3)]
        public DChangesetData ChangesetData { get; set; }

        [ProtoMember(4)]
        public List<DObject> StoredObjects { get; set; }

        [ProtoMember(5)]
        public string ExceptionMessage { get; set; }

        [ProtoMember(6)]
        public string ExceptionCallStack { get; set; }

        [ProtoMember(7)]
        public TimeSpan Duration { get; set; }
    }
}
