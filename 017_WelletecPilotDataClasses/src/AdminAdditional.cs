/*
 * Protobuf contracts for the admin journal: DAdminAction is one stored entry,
 * DFailedAdminActionAdditional carries an exception message, and AdminJournalRequest carries
 * filters and paging values for reading entries. Each ProtoMember number is the field's wire tag.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DAdminAction
    {
        [ProtoMember(1)]
        public ulong Id { get; set; }

        [ProtoMember(2)]
        public string UserName { get; set; }

        [ProtoMember(3)]
        public string Ip { get; set; }

        [ProtoMember(4)]
        public DateTime ServerDateTime { get; set; }

        [ProtoMember(5)]
        public AdminEventKind EventKind { get; set; }

        /// <summary>
        /// Kept as raw bytes; nothing in this class says which payload type they hold.
        /// </summary>
        [ProtoMember(6)]
        public byte[] AdditionalInfo { get; set; }
    }

    [ProtoContract]
    public class DFailedAdminActionAdditional
    {
        [ProtoMember(1)]
        public string ExceptionMessage { get; set; }
    }
    
    [ProtoContract]
    public class AdminJournalRequest
    {
        [ProtoMember(1)]
        public int Count { get; set; }

        /// <summary>
        /// Nullable so a request can leave the starting id unset rather than send zero.
        /// </summary>
        [ProtoMember(2)]
        public ulong? FromId { get; set; }

        [ProtoMember(3)]
        public string UserName { get; set; }

        [ProtoMember(4)]
        public string Ip { get; set; }

        [ProtoMember(5)]
        public DateTime? StartDate { get; set; }

        [ProtoMember(6)]
        public DateTime? EndDate { get; set; }

        [ProtoMember(7)]
        public AdminEventKind[] EventKinds { get; set; }
    }
}
