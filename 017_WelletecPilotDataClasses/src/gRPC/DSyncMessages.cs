/*
 * Request and response wrappers for unary sync calls: submitting changes, fetching changesets by
 * range, objects and their access, settings, people, organisation units, database info, metadata,
 * history, subscribers and custom notifications. Most types wrap a single payload or an id list in
 * member 1. Every list and array member starts empty rather than null, so a fresh instance can be
 * read or filled without a null check.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    /// <summary>
    /// Carries a DChangesetData in; DChangeResponse returns a DChangeset.
    /// </summary>
    [ProtoContract]
    public sealed class DChangeRequest
    {
        [ProtoMember(1)]
        public DChangesetData ChangesetData { get; set; }
    }

    [ProtoContract]
    public sealed class DChangeResponse
    {
        [ProtoMember(1)]
        public DChangeset Changeset { get; set; }
    }

    [ProtoContract]
    public sealed class DChangesetsResponse
    {
        [ProtoMember(1)]
        public List<DChangeset> Changesets { get; set; } = new List<DChangeset>();
    }

    [ProtoContract]
    public sealed class DChangesetsRequest
    {
        /// <summary>
        /// A changeset range given by its two ends, as longs, matching the LastChangesetId position
        /// sent on the notification stream.
        /// </summary>
        [ProtoMember(1)]
        public long First { get; set; }

        [ProtoMember(2)]
        public long Last { get; set; }
    }

    [ProtoContract]
    public sealed class DObjectsResponse
    {
        [ProtoMember(1)]
        public List<DObject> Objects { get; set; } = new List<DObject>();
    }

    [ProtoContract]
    public sealed class DObjectsWithAccessResponse
    {
        [ProtoMember(1)]
        public List<DObjectWithAccess> Objects { get; set; } = new List<DObjectWithAccess>();
    }


    [ProtoContract]
    public sealed class DObjectSearchRequest
    {
        [ProtoMember(1)]
        public DSearchDefinition Search { get; set; }
    }

    [ProtoContract]
    public sealed class DObjectSearchResponse
    {
        [ProtoMember(1)]
        public DSearchResult Result { get; set; }
    }

    [ProtoContract]
    public sealed class DObjectWithAccess
    {
        /// <summary>
        /// Pairs an object with an AccessLevel and a list of int subtypes; members keep tags 1 to
        /// 3, and renumbering them changes the wire format.
        /// </summary>
        [ProtoMember(1)]
        public DObject Object { get; set; }
        [ProtoMember(2)]
        public AccessLevel AccessLevel { get; set; }
        [ProtoMember(3)]
        public List<int> Subtypes { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DAccessRecordsRequest
    {
        /// <summary>
        /// Ids whose access records are wanted; each DObjectAccessRecords in the reply carries its
        /// ObjectId, so entries can be matched back to these ids.
        /// </summary>
        [ProtoMember(1)]
        public Guid[] ObjectIds { get; set; } = Array.Empty<Guid>();
    }

    [ProtoContract]
    public sealed class DAccessRecordsResponse
    {
        [ProtoMember(1)]
        public List<DObjectAccessRecords> Objects { get; set; } = new List<DObjectAccessRecords>();
    }

    [ProtoContract]
    public sealed class DObjectAccessRecords
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }
        [ProtoMember(2)]
        public List<AccessRecord> Records { get; set; } = new List<AccessRecord>();
    }

    [ProtoContract]
    public sealed class DPersonAccessRequest
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public int PersonId { get; set; }
        
        /// <summary>
        /// The person and organisation-unit access requests have the same shape and differ only in
        /// the int id at tag 2; DAccessResponse returns a single AccessLevel.
        /// </summary>
        [ProtoMember(3)]
        public DAccessFlags Flags { get; set; }
    }

    [ProtoContract]
    public sealed class DOrganisationUnitAccessRequest
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public int OrgUnitId { get; set; }

        [ProtoMember(3)]
        public DAccessFlags Flags { get; set; }
    }

    [ProtoContract]
    public sealed class DAccessResponse
    {
        [ProtoMember(1)]
        public AccessLevel AccessLevel { get; set; }
    }

    [ProtoContract]
    public sealed class DSettingsRequest
    {
        [ProtoMember(1)]
        public string Key { get; set; }
    }

    [ProtoContract]
    public sealed class DSettingsChangeRequest
    {
        [ProtoMember(1)]
        public DSettingsChange Change { get; set; }
    }

    [ProtoContract]
    public sealed class DSettingsResponse
    {
        [ProtoMember(1)]
        public DSettings Settings { get; set; }
    }

    [ProtoContract]
    public sealed class DPeopleSyncRequest
    {
        /// <summary>
        /// A long change counter of the same kind as LastPersonChange on the notification stream;
        /// DOrganisationUnitsSyncRequest has the matching field for organisation units.
        /// </summary>
        [ProtoMember(1)]
        public long LastKnownChange { get; set; }
    }

    [ProtoContract]
    public sealed class DPeopleRequest
    {
        [ProtoMember(1)]
        public int[] Ids { get; set; } = Array.Empty<int>();
    }

    /// <summary>
    /// Both update responses have no members and so serialize to zero bytes; they carry only the
    /// fact that the call returned.
    /// </summary>
    [ProtoContract]
    public sealed class DPersonUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DOrganisationUnitUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DOrganisationUnitUpdateRequest
    {
        [ProtoMember(1)]
        public DOrganisationUnitUpdateInfo UpdateInfo { get; set; }
    }

    [ProtoContract]
    public sealed class DPersonUpdateRequest
    {
        [ProtoMember(1)]
        public DPersonUpdateInfo PersonUpdateInfo { get; set; }
    }

    [ProtoContract]
    public sealed class DOrganisationUnitsSyncRequest
    {
        [ProtoMember(1)]
        public long LastKnownChange { get; set; }
    }

    [ProtoContract]
    public sealed class DOrganisationUnitsRequest
    {
        [ProtoMember(1)]
        public int[] Ids { get; set; } = Array.Empty<int>();
    }

    [ProtoContract]
    public sealed class DDatabaseInfoResponse
    {
        [ProtoMember(1)]
        public DDatabaseInfo DatabaseInfo { get; set; }
    }

    [ProtoContract]
    public sealed class DMetadataRequest
    {
        /// <summary>
        /// A long, matching MetadataVersion in DNotificationPositions.
        /// </summary>
        [ProtoMember(1)]
        public long LocalVersion { get; set; }
    }

    [ProtoContract]
    public sealed class DObjectsRequest
    {
        [ProtoMember(1)]
        public Guid[] Ids { get; set; } = Array.Empty<Guid>();
    }

    [ProtoContract]
    public sealed class DHistoryResponse
    {
        /// <summary>
        /// Declared as IEnumerable but initialised with an empty List, so a fresh instance
        /// enumerates as empty instead of failing on null.
        /// </summary>
        [ProtoMember(1)]
        public IEnumerable<DHistoryItem> HistoryItems { get; set; } = new List<DHistoryItem>();
    }

    [ProtoContract]
    public sealed class DHistoryRequest
    {
        [ProtoMember(1)]
        public Guid[] Ids { get; set; } = Array.Empty<Guid>();
    }

    [ProtoContract]
    public sealed class DSubscribersRequest
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }
    }

    [ProtoContract]
    public sealed class DSubscribersResponse
    {
        [ProtoMember(1)]
        public List<int> Subscribers { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DCustomNotificationSubscribeRequest
    {
        [ProtoMember(1)]
        public string Name { get; set; }
    }


    /// <summary>
    /// A custom notification is a name plus an opaque byte payload. The send request and the
    /// streamed message share that shape, and DCustomNotificationSubscribeRequest carries a Name
    /// string of the same kind.
    /// </summary>
    [ProtoContract]
    public sealed class DCustomNotificationMessage
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }

    [ProtoContract]
    public sealed class DCustomNotificationSendRequest
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }

    [ProtoContract]
    public sealed class DSettingsChangedMessage
    {
        /// <summary>
        /// Carries only a key, with no value; DSettingsRequest takes a key of the same type, and
        /// DSettingsResponse returns DSettings.
        /// </summary>
        [ProtoMember(1)]
        public string SettingKey { get; set; }
    }
}
