/*
 * Items sent on server streams, and the request that subscribes to notification topics. Each
 * stream item pairs a DStreamHeartbeat with one payload field, both null by default, so a reader
 * checks which member is set before using it. DNotificationItem carries a positions record plus
 * optional changesets for objects, organisation units, people, metadata and settings.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DNotificationSubscribeRequest
    {
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add topics without creating the
        /// list first.
        /// </summary>
        [ProtoMember(1)]
        public List<DNotificationTopic> Topics { get; set; } = new List<DNotificationTopic>();
    }

    [ProtoContract]
    public sealed class DNotificationPositions
    {
        /// <summary>
        /// All four positions are longs, the same width as LastKnownChange in DPeopleSyncRequest
        /// and LocalVersion in DMetadataRequest.
        /// </summary>
        [ProtoMember(1)]
        public long LastChangesetId { get; set; }

        [ProtoMember(2)]
        public long LastPersonChange { get; set; }

        [ProtoMember(3)]
        public long LastOrgUnitChange { get; set; }

        [ProtoMember(4)]
        public long MetadataVersion { get; set; }

        /// <summary>
        /// Positions can carry a heartbeat too; it is null by default and written only when set.
        /// </summary>
        [ProtoMember(5)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DNotificationItem
    {
        /// <summary>
        /// All six members default to null, and protobuf-net writes only those that are set, so one
        /// item may carry any mix of them.
        /// </summary>
        [ProtoMember(1)]
        public DNotificationPositions Positions { get; set; } = null;

        [ProtoMember(2)]
        public DChangeset Changeset { get; set; } = null;

        [ProtoMember(3)]
        public OrganisationUnitChangeset OrganisationUnits { get; set; } = null;

        [ProtoMember(4)]
        public PersonChangeset People { get; set; } = null;

        [ProtoMember(5)]
        public DMetadataChangeset Metadata { get; set; } = null;

        [ProtoMember(6)]
        public DSettingsChangedMessage Settings { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DPersonNotificationStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DNotificationChangeset Notifications { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DMessageStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DMessageEvent Event { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DCustomNotificationStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DCustomNotificationMessage Notification { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DRuleChangeStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DRuleChange Change { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DCommandStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DCommandRequest Command { get; set; } = null;
    }

    [ProtoContract]
    public sealed class DSearchStreamItem
    {
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; } = null;

        [ProtoMember(2)]
        public DSearchResult Result { get; set; } = null;
    }
}
