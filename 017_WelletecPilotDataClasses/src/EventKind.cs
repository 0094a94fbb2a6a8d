/*
 * Lists the kinds of user-journal event stored in DUserAction.EventKind and filtered by
 * JournalRequest.EventKinds. As with AdminEventKind, protobuf-net writes the underlying integer,
 * which here comes from declaration order, not from the ProtoEnum Name.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    public enum EventKind
    {
        /// <summary>
        /// Value 0, the EventKind of a new DUserAction until it is set.
        /// </summary>
        [ProtoEnum(Name = "0")] None,

        [ProtoEnum(Name = "1")] ConsumedLicenseAction,

        [ProtoEnum(Name = "2")] SessionOpened,

        [ProtoEnum(Name = "3")] AuthenticationError,

        [ProtoEnum(Name = "4")] PositionAdded,

        [ProtoEnum(Name = "5")] PositionDeleted,

        [ProtoEnum(Name = "6")] PositionChanged,

        [ProtoEnum(Name = "7")] ViceChanged,

        [ProtoEnum(Name = "8")] TaskStatusChanging,

        [ProtoEnum(Name = "9")] TaskExecutorAdded,

        [ProtoEnum(Name = "10")] TaskExecutorDeleted,

        [ProtoEnum(Name = "11")] AttributeChanging,

        [ProtoEnum(Name = "12")] AccessChanging,

        [ProtoEnum(Name = "13")] SecretAccessChanging,

        [ProtoEnum(Name = "14")] SecretStatusChanging,

        [ProtoEnum(Name = "15")] SnapshotsDeletion,

        [ProtoEnum(Name = "16")] FileRead,

        [ProtoEnum(Name = "17")] FileReadDenied,

        [ProtoEnum(Name = "18")] MetadataChanged,

        [ProtoEnum(Name = "19")] PersonChanged,

        [ProtoEnum(Name = "20")] RunDesignerScriptsList,

        [ProtoEnum(Name = "21")] RunDesignerUpdateScriptCode,

        [ProtoEnum(Name = "22")] RemovedToTrash,

        [ProtoEnum(Name = "23")] Restored,
        
        /// <summary>
        /// Value 24 by position, following Restored at 23, though its Name is "25".
        /// </summary>
        [ProtoEnum(Name = "25")] RelationCreated,

        [ProtoEnum(Name = "26")] RelationDeleted,

        [ProtoEnum(Name = "27")] MainFileUpdated,

        [ProtoEnum(Name = "28")] FileVersionUpdated,

        /// <summary>
        /// Names jump to "100" here, but the implicit value continues at 28.
        /// </summary>
        [ProtoEnum(Name = "100")] ServerScriptEvent,
        [ProtoEnum(Name = "101")] LicenseConsuming,
        [ProtoEnum(Name = "102")] LicenseReleasing,
        [ProtoEnum(Name = "103")] UnsuccessfulChangeset,
        /// <summary>
        /// Old journal kinds named by update script S20210920; no copy shows their old numbers, so
        /// they are appended here.
        /// </summary>
        [ProtoEnum(Name = "104")] ObjectStateChanging,
        /// <summary>
        /// Last member, value 33; kinds appended after it take 34 and up without shifting stored
        /// values.
        /// </summary>
        [ProtoEnum(Name = "105")] AcceptObject
    }
}
