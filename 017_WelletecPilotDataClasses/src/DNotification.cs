/*
 * Protobuf notification about a change to an object. It records who started the change, when it
 * happened, the kind of change and its source, and version, changeset, file name and message
 * details.
 */
using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DNotification : INNotification, IProvideDto<DNotification>
    {
        /// <summary>
        /// A single shared instance with every field at its default, typed as the interface;
        /// changing it through the concrete type would affect every user.
        /// </summary>
        public static readonly INNotification Null = new DNotification();

        /// <summary>
        /// Tag 8 is out of declaration order. The tag numbers, not the order, define the wire
        /// format, so existing tags must keep their numbers.
        /// </summary>
        [ProtoMember(8)]
        public Guid Id { get; set; }
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }
        [ProtoMember(2)]
        public string Title { get; set; }

        [ProtoMember(3)]
        public int? InitiatedByPersonId { get; set; }

        [ProtoMember(4)]
        public DateTime DateTime { get; set; }
        [ProtoMember(5)]
        public int TypeId { get; set; }
        
        [ProtoMember(6)]
        public NotificationChangeKind ChangeKind { get; set; }

        [ProtoMember(7)]
        public NotificationSourceKind SourceKind { get; set; }

        [ProtoMember(9)]
        public DateTime VersionTime { get; set; }

        [ProtoMember(10)]
        public string NameOfChangedFile { get; set; }

        [ProtoMember(11)]
        public long ChangesetId { get; set; }

        [ProtoMember(12)]
        public string Message { get; set; }

        [ProtoMember(13)]
        public string NotificationName { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DNotification IProvideDto<DNotification>.Dto => this;
    }
}
