using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Values are fixed as one byte and may be stored or sent, so existing numbers must not be
    /// renumbered or reused.
    /// </summary>
    [ProtoContract]
    public enum OrgUnitKind : byte
    {
        Department = 0,
        Position = 1,
        Group = 2
    }

    public static class Protocols
    {
        /// <summary>
        /// Scheme prefix for links the application opens; the navigate form appends the action name
        /// directly after the slashes.
        /// </summary>
        public const string PILOT_URI_PROTOCOL = "piloturi://";

        public const string PILOT_URI_NAVIGATE_PROTOCOL = PILOT_URI_PROTOCOL + "navigate";
    }

    public enum ReferenceBookAttributeEditorType
    {
        Dialog,
        ComboBox
    }

    public enum ReferenceBookConfigurationKind
    {
        Enum,
        Object,
        OrgUnit,
        Type
    }

    [ProtoContract]
    public enum RelationType
    {
        SourceFiles = 1,
        TaskInitiatorAttachments = 2,
        TaskExecutorAttachments = 3,
        MessageAttachments = 4,
        Custom = 5,
        TaskAttachments = 6,
        Publish = 7,
        SliceExecutors = 8,
        Layer = 9,
        LinkedTo = 10,
        Section = 11,

        // Older relation kinds read by the client's local storage (its database upgrade scripts and
        // change parser); the server sends none of them.
        Child = 12,
        File = 13,
        Source = 14,
        AttachedFrom = 15,
        TaskReportTo = 16,
        Argument = 17,
        // Named by the desktop client (038).
        Main = 18,
        Complex = 19,
        ProjectFileVersion = 20,
        ReferenceFrom = 21,
        AttributeValue = 22,
        ToTypicalAttributedFile = 23,
        // Named by the plug-in host (076): the SDK members its by-name maps carry back.
        SimpleLink = 24,
        RelationBasic = 25,
        References = 26,
        Assignment = 27,
        ModelPartParentModelPart = 28,
        BimCoordinationModelBaseModel = 29,
        // Named by 038's linked objects and linked tasks tabs.
        AttachedFile = 30,
        Task = 31
    }

    [ProtoContract]
    public enum SearchKind
    {
        Custom = 0,
        RecycleBin = 1,
        PilotStorageRecycleBin = 2,
        FileContent = 3,
        CustomRefreshable = 4,
        // Named by the desktop client (038).
        Local = 5,
        Global = 6,
        Objects = 7,
        SearchAnywhere = 8,
        ByTitleObjectType = 9,
        // Named by the older task list (038 Tasks/): its filter tabs.
        Work = 10,
        Incoming = 11,
        InControl = 12,
        Completed = 13,
        Canceled = 14
    }

    /// <summary>
    /// Stored under the task attribute key "state"; keep numbers stable, since zero means no state
    /// set.
    /// </summary>
    public enum State
    {
        None = 0,
        Assigned = 1,
        InProgress = 2,
        Revoked = 3,
        OnValidation = 4,
        Completed = 5,
        // Named by the plug-in host (076).
        Draft = 6,
        Approved = 7,
        Discarded = 8,
        // Named by the older task generation (038 Tasks/).
        Active = 9,
        Notified = 10,
        Readed = 11,
        TaskNone = 12,
        Removed = 13,
        Delegated = 14,
    }

    public static class SystemRelationNames
    {
        /// <summary>
        /// The suffix keeps this system relation name distinct from any user-defined relation name.
        /// </summary>
        public const string PUBLISHED_SOURCE_RELATION = "Publish_33E318D3-624A-4752-840A-14DA90211950";
    }

    public static class SystemTaskAttributes
    {
        public const string INITIATOR_POSITION = "initiator";
        public const string EXECUTOR_POSITION = "executor";
        public const string RESPONSIBLE_POSITION = "responsible";
        public const string DATE_OF_ASSIGNMENT = "dateOfAssignment";
        public const string DEADLINE_DATE = "deadlineDate";
        public const string DEADLINE_DATE_FOR_TEMPLATE = "deadlineDateRelativeForTemplate";
        public const string WORKING_DAYS_DEADLINE_DATE_FOR_TEMPLATE = "wdDeadlineTemplate";
        public const string RELATIVE_DEADLINE = "relativeDeadlineDays";
        public const string WORKING_DAYS_RELATIVE_DEADLINE = "wdRelativeDeadline";
        public const string DATE_OF_COMPLETION = "dateOfCompletion";
        public const string DATE_OF_REVOCATION = "dateOfRevocation";
        public const string STATE = "state";
        public const string STAGE_ORDER = "order";

        public const string AUTO_COMPLETE_PARENT = "autoCompleteParent";
        public const string ATTACHMENTS = "attachments";
    }
}
