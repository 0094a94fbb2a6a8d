/*
 * Protobuf request for user-journal entries, with optional person, event-kind, date and
 * object-type filters, and paging by starting id and count.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    using ProtoBuf;

    [ProtoContract]
    public class JournalRequest
    {
        /// <summary>
        /// Nullable so this filter can be left unset.
        /// </summary>
        [ProtoMember(1)] public int? PersonId { get; set; }

        [ProtoMember(2)] public EventKind[] EventKinds { get; set; }

        [ProtoMember(3)] public DateTime? StartDate { get; set; }

        [ProtoMember(4)] public DateTime? EndDate { get; set; }

        [ProtoMember(5)] public ulong? FromId { get; set; }

        [ProtoMember(6)] public int Count { get; set; }

        [ProtoMember(7)] public int[] ObjectTypesIds { get; set; }
    }
}
