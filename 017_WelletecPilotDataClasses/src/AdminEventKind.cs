/*
 * Lists the kinds of administrative event that DAdminAction.EventKind records and
 * AdminJournalRequest.EventKinds filters on. protobuf-net writes an enum as its underlying
 * integer, and no member here sets one explicitly, so each value is the member's position in
 * declaration order; the ProtoEnum Name only gives the member its name in the contract. Inserting,
 * removing or reordering members changes what every later stored number decodes to, while
 * appending at the end leaves existing numbers intact.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    public enum AdminEventKind
    {
        /// <summary>
        /// Value 0, which is also what EventKind holds on a new DAdminAction until it is set.
        /// </summary>
        [ProtoEnum(Name = "0")]
        None,

        [ProtoEnum(Name = "1")] 
        AdminCardCreated,

        [ProtoEnum(Name = "2")] 
        AdminCardEdited,

        [ProtoEnum(Name = "3")] 
        AdminCardDeleted,

        /// <summary>
        /// Login, LoginDenied, Logout and FailedLogin are separate members, so a filter meant to
        /// cover every sign-in outcome has to list each one.
        /// </summary>
        [ProtoEnum(Name = "4")]
        Login,

        [ProtoEnum(Name = "5")]
        LoginDenied,

        [ProtoEnum(Name = "6")]
        AttributeEdited,

        [ProtoEnum(Name = "7")]
        AttributeDeleted,

        [ProtoEnum(Name = "8")]
        AttributeCreated,

        [ProtoEnum(Name = "9")]
        AccessLevelChanged,

        [ProtoEnum(Name = "10")]
        SecurityEventsConfigChanged,

        [ProtoEnum(Name = "11")]
        PreloadConfigChanged,

        [ProtoEnum(Name = "12")]
        SecretSnapshot,

        [ProtoEnum(Name = "13")]
        ScriptChanged,

        [ProtoEnum(Name = "14")]
        NotificationsConfigChanged,

        [ProtoEnum(Name = "15")]
        DownloadSettingsConfigChanged,

        [ProtoEnum(Name = "16")]
        MinClientVersionConfigChanged,

        [ProtoEnum(Name = "17")] 
        RestoreToState,

        [ProtoEnum(Name = "18")] 
        ClearTree,

        [ProtoEnum(Name = "19")]
        StartLogging,

        [ProtoEnum(Name = "20")]
        StopLogging,

        [ProtoEnum(Name = "21")]
        JournalPurged,

        [ProtoEnum(Name = "22")]
        JournalConfigChanged,

        [ProtoEnum(Name = "23")]
        PluginDisabled,

        [ProtoEnum(Name = "24")]
        PluginEnabled,

        [ProtoEnum(Name = "25")]
        PluginUploaded,

        [ProtoEnum(Name = "26")]
        PluginDeleted,

        [ProtoEnum(Name = "27")]
        PluginCreated,

        [ProtoEnum(Name = "28")]
        PluginUpdated,

        [ProtoEnum(Name = "29")]
        LicenseCapacity,

        [ProtoEnum(Name = "30")]
        LicenseEnd,

        [ProtoEnum(Name = "31")]
        PluginFailed,

        [ProtoEnum(Name = "32")]
        PluginChangedByUser,

        [ProtoEnum(Name = "33")]
        ArchivedVolumeChanged,

        [ProtoEnum(Name = "34")]
        VolumeChanged,
                
        /// <summary>
        /// Its implicit value is 35, following VolumeChanged at 34, while its Name is "36"; from
        /// here on, look values up by position rather than by Name.
        /// </summary>
        [ProtoEnum(Name = "36")]
        BackupStarted,
                
        [ProtoEnum(Name = "37")]
        BackupFinished,
                
        [ProtoEnum(Name = "38")]
        BackupRestored,
                
        [ProtoEnum(Name = "39")]
        BackupVerified,
                
        /// <summary>
        /// The ImportedConfiguration members run from Started to Completed, with a created and an
        /// updated kind for each imported item type in between.
        /// </summary>
        [ProtoEnum(Name = "40")]
        ImportedConfigurationStarted,
                
        [ProtoEnum(Name = "41")]
        ImportedConfigurationUpdatedType,
                
        [ProtoEnum(Name = "42")]
        ImportedConfigurationCreatedType,
                
        [ProtoEnum(Name = "43")]
        ImportedConfigurationCreatedTemplate,
                
        [ProtoEnum(Name = "44")]
        ImportedConfigurationUpdatedTemplate,
                
        [ProtoEnum(Name = "45")]
        ImportedConfigurationUpdatedUserState,
                
        [ProtoEnum(Name = "46")]
        ImportedConfigurationCreatedUserState,
                
        [ProtoEnum(Name = "47")]
        ImportedConfigurationUpdatedRelationKind,

        [ProtoEnum(Name = "48")]
        ImportedConfigurationCreatedRelationKind,
                
        [ProtoEnum(Name = "49")]
        ImportedConfigurationCreatedVolume,
                
        [ProtoEnum(Name = "50")]
        ImportedConfigurationUpdatedVolume,
                
        [ProtoEnum(Name = "51")]
        ImportedConfigurationCreatedContinuedAttributeCounter,
                
        [ProtoEnum(Name = "52")]
        ImportedConfigurationUpdatedContinuedAttributeCounter,
                
        [ProtoEnum(Name = "53")]
        ImportedConfigurationCompleted,
                
        [ProtoEnum(Name = "54")]
        FilesStorageCleaningStarted,
                
        [ProtoEnum(Name = "55")]
        FilesStorageCleaningCompleted,
                
        [ProtoEnum(Name = "56")]
        RuntimeError,

        [ProtoEnum(Name = "57")]
        OrgStructChanged,
        /// <summary>
        /// Written one per line but numbered the same way, so Logout is 57 by position.
        /// </summary>
        [ProtoEnum(Name = "58")] Logout,
        [ProtoEnum(Name = "59")] FailedLogin,
        [ProtoEnum(Name = "60")] AdminAdded,
        [ProtoEnum(Name = "61")] AdminChanged,
        /// <summary>
        /// The trailing comma is legal C#; a kind appended after it takes value 62.
        /// </summary>
        [ProtoEnum(Name = "62")] AdminRemoved,
    }
}
