using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Stored object: its place in the tree, attributes, file snapshots, access list and state.
    /// Tag numbers follow the order of INObject and must not be renumbered.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} TypeId = {TypeId} ParentId = {ParentId}")]
    public class DObject : INObject, IProvideDto<DObject>, IClonableTo<DObject>
    {
        /// <summary>
        /// Well-known ids of the system roots. The global root is the top of the tree; the others
        /// hang under it.
        /// </summary>
        public static readonly Guid GlobalRootId = new Guid("00000000-0000-0000-0000-0000000000a0");
        public static readonly Guid RootId = new Guid("00000000-0000-0000-0000-0000000000a1");
        public static readonly Guid TaskRootId = new Guid("00000000-0000-0000-0000-0000000000a2");
        public static readonly Guid ExtensionRootId = new Guid("00000000-0000-0000-0000-0000000000a3");
        public static readonly Guid ReportRootId = new Guid("00000000-0000-0000-0000-0000000000a4");
        public static readonly Guid TaskTemplateRootId = new Guid("00000000-0000-0000-0000-0000000000a5");
        public static readonly Guid DocumentTemplateRootId = new Guid("00000000-0000-0000-0000-0000000000a6");
        public static readonly Guid WorkingDaysCalendarRootId = new Guid("00000000-0000-0000-0000-0000000000a7");

        /// <summary>
        /// The roots under the global root.
        /// </summary>
        public static readonly IReadOnlyList<Guid> RootsIds = new[]
        {
            RootId, TaskRootId, ExtensionRootId, ReportRootId, TaskTemplateRootId, DocumentTemplateRootId,
            WorkingDaysCalendarRootId
        };

        /// <summary>
        /// Shared placeholder for "not loaded yet"; compare by reference and never change it.
        /// </summary>
        public static readonly DObject Null = new DObject();

        public DObject()
        {
            // Get-only collections: protobuf-net fills the ones created here.
            Children = new List<DChild>();
            Relations = new List<DRelation>();
            Subscribers = new HashSet<int>();
            Attributes = new Dictionary<string, DValue>();
            ActualFileSnapshot = new DFilesSnapshot();
            PreviousFileSnapshots = new List<DFilesSnapshot>();
            Access = new List<AccessRecord>();
            StateInfo = new DStateInfo();
            Context = new List<Guid>();
            HistoryItems = new List<Guid>();
#pragma warning disable 618
            Files = new List<DFile>();
            OldRelations = new Dictionary<RelationType, List<Guid>>();
            OldChildren = new OldChildrenLists();
#pragma warning restore 618
        }

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public int TypeId { get; set; }

        [ProtoMember(3)]
        public Guid ParentId { get; set; }

        /// <summary>
        /// Number of the last changeset that touched this object.
        /// </summary>
        [ProtoMember(5)]
        public long LastChange { get; set; }

        [ProtoMember(4)]
        public List<DChild> Children { get; }

        [ProtoMember(6)]
        public List<DRelation> Relations { get; }

        [ProtoMember(7)]
        public HashSet<int> Subscribers { get; }

        [ProtoMember(8)]
        public Dictionary<string, DValue> Attributes { get; }

        [ProtoMember(9)]
        public DFilesSnapshot ActualFileSnapshot { get; set; }

        [ProtoMember(10)]
        public List<DFilesSnapshot> PreviousFileSnapshots { get; }

        [ProtoMember(11)]
        public DateTime Created { get; set; }

        [ProtoMember(12)]
        public int CreatorId { get; set; }

        [ProtoMember(13)]
        public int ModifiedBy { get; set; }

        [ProtoMember(14)]
        public DateTime ModifiedDate { get; set; }

        [ProtoMember(15)]
        public List<AccessRecord> Access { get; }

        [ProtoMember(16)]
        public DStateInfo StateInfo { get; set; }

        [ProtoMember(17)]
        public SecretInfo SecretInfo { get; set; }

        /// <summary>
        /// Ids of the objects making up this object's context (its ancestors).
        /// </summary>
        [ProtoMember(18)]
        public List<Guid> Context { get; }

        [ProtoMember(19)]
        public List<Guid> HistoryItems { get; }

        /// <summary>
        /// Files of the format before file snapshots; update scripts move them into
        /// ActualFileSnapshot. New objects leave it empty.
        /// </summary>
        [ProtoMember(20)]
        [Obsolete("Use ActualFileSnapshot.Files instead")]
        public List<DFile> Files { get; }

        /// <summary>
        /// Related object ids by relation type, the format before DRelation; update scripts turn
        /// them into Relations. New objects leave it empty.
        /// </summary>
        [ProtoMember(21)]
        [Obsolete("Use Relations instead")]
        public Dictionary<RelationType, List<Guid>> OldRelations { get; }

        /// <summary>
        /// Child ids of the format before DChild, kept apart for the tree and for tasks; update
        /// scripts turn them into Children. New objects leave it empty.
        /// </summary>
        [ProtoMember(22)]
        [Obsolete("Use Children instead")]
        public OldChildrenLists OldChildren { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<DChild> INObject.Children => Children;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<DRelation> INObject.Relations => Relations;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyCollection<int> INObject.Subscribers => Subscribers;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyDictionary<string, DValue> INObject.Attributes => Attributes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        INFilesSnapshot INObject.ActualFileSnapshot => ActualFileSnapshot;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INFilesSnapshot> INObject.PreviousFileSnapshots => PreviousFileSnapshots;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<AccessRecord> INObject.Access => Access;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        INStateInfo INObject.StateInfo => StateInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<Guid> INObject.Context => Context;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<Guid> INObject.HistoryItems => HistoryItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DObject IProvideDto<DObject>.Dto => this;

        /// <summary>
        /// Deep copy: collections, snapshots, attribute values and the state info are copied, so
        /// changing the clone leaves this object as it was.
        /// </summary>
        public DObject Clone()
        {
            var clone = new DObject
            {
                Id = Id,
                TypeId = TypeId,
                ParentId = ParentId,
                LastChange = LastChange,
                Created = Created,
                CreatorId = CreatorId,
                ModifiedBy = ModifiedBy,
                ModifiedDate = ModifiedDate,
                SecretInfo = SecretInfo,
                ActualFileSnapshot = ActualFileSnapshot?.Clone(),
                StateInfo = StateInfo?.Clone()
            };
            clone.Children.AddRange(Children);
            clone.Relations.AddRange(Relations);
            clone.Subscribers.UnionWith(Subscribers);
            foreach (var attribute in Attributes)
                clone.Attributes.Add(attribute.Key, attribute.Value?.Clone());
            clone.PreviousFileSnapshots.AddRange(PreviousFileSnapshots.Select(x => x.Clone()));
            clone.Access.AddRange(Access);
            clone.Context.AddRange(Context);
            clone.HistoryItems.AddRange(HistoryItems);
#pragma warning disable 618
            clone.Files.AddRange(Files.Select(x => x.Clone()));
            foreach (var relations in OldRelations)
                clone.OldRelations.Add(relations.Key, new List<Guid>(relations.Value));
            clone.OldChildren.Tree.AddRange(OldChildren.Tree);
            clone.OldChildren.Tasks.AddRange(OldChildren.Tasks);
#pragma warning restore 618
            return clone;
        }

        /// <summary>
        /// Children lists of the format before DChild.
        /// </summary>
        [ProtoContract]
        public class OldChildrenLists
        {
            public OldChildrenLists()
            {
                Tree = new List<Guid>();
                Tasks = new List<Guid>();
            }

            [ProtoMember(1)]
            public List<Guid> Tree { get; }

            [ProtoMember(2)]
            public List<Guid> Tasks { get; }

            public IEnumerable<Guid> All()
            {
                return Tree.Concat(Tasks);
            }

            public void Clear()
            {
                Tree.Clear();
                Tasks.Clear();
            }
        }
    }
}
