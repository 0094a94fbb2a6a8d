/*
 * Holds one changeset as a protobuf contract: a list of changes plus who made it, when, why and
 * from which source. The object serves as its own DTO, and INChangesetData reads its changes
 * through a read-only view of the same list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DChangesetData : INChangesetData, IProvideDto<DChangesetData>
    {
        [ProtoMember(1)]
        public long Id { get; set; }

        [ProtoMember(2)]
        public Guid Identity { get; set; }

        [ProtoMember(3)]
        public List<DChange> Changes { get; private set; }

        /// <summary>
        /// Returns the same List&lt;DChange&gt; instance, not a copy, typed as
        /// IReadOnlyList&lt;INChange&gt;. It is hidden from the debugger so the list shows only
        /// once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INChange> INChangesetData.Changes => Changes;

        [ProtoMember(5)]
        public DateTime Created { get; set; }

        [ProtoMember(6)]
        public int CreatorId { get; set; }

        [ProtoMember(7)]
        public string Reason { get; set; }

        [ProtoMember(8)]
        public ChangesetDataSource Source { get; set; }

        [ProtoMember(9)]
        public Guid? ExtensionId { get; set; }

        /// <summary>
        /// In this constructor and the capacity constructor, Id stays 0 and Created stays
        /// DateTime.MinValue until they are set.
        /// </summary>
        public DChangesetData()
        {
            Identity = Guid.Empty;
            Changes = new List<DChange>();
            Source = ChangesetDataSource.Native;
        }

        public DChangesetData(int changesCapacity)
        {
            Identity = Guid.Empty;
            Changes = new List<DChange>(changesCapacity);
            Source = ChangesetDataSource.Native;
        }

        public DChangesetData(Guid identity, DateTime created, int creatorId, string reason, IEnumerable<DChange> changes, ChangesetDataSource source = ChangesetDataSource.Native, Guid? extensionId = null)
        {
            Identity = identity;
            Created = created;
            CreatorId = creatorId;
            Reason = reason;
            // Copies the sequence into a new list, so later edits to the caller's collection do
            // not show here; a null sequence throws.
            Changes = new List<DChange>(changes);
            Source = source;
            ExtensionId = extensionId;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DChangesetData IProvideDto<DChangesetData>.Dto => this;
    }
}
