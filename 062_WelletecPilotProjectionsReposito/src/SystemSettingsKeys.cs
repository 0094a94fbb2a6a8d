namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Fixed lookup keys for shared system settings. Each value is a name prefix plus a GUID
    /// suffix, so changing any character makes stored settings unreachable under the new key.
    /// </summary>
    public static class SystemSettingsKeys
    {
        public static string FavoritesFeatureKey { get; } = "Favorites-880e609e-54f9-4463-9c5e-f2b742a944dc";
        /// <summary>
        /// Shares its GUID suffix with FavoritesFeatureKey; only the prefix tells these two keys
        /// apart, so the prefix must stay unique.
        /// </summary>
        public static string PilotStorageDriveLetter { get; } = "PilotStorageDriveLetter-880e609e-54f9-4463-9c5e-f2b742a944dc";
        public static string AgreementRolesFeatureKey { get; } = "AgreementRoles-0a782ccd-adb3-484f-8fb2-a6c58fc5a61d";
        /// <summary>
        /// The GUID here is upper-case while most others are lower-case; the exact string is the
        /// key, so keep the case as it is.
        /// </summary>
        public static string AnnotationStatusesFeatureKey { get; } = "AnnotationStatuses-BFCDFFBC-9F27-4071-B9C8-478F7A4BBC45";
        public static string TasksFiltersFeatureKey { get; } = "TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7";
        public static string MountedItemsList { get; } = "MountedItems-29eff31a-8bd2-40a2-bdac-c020db132c8b";
        public static string WorkfoldersList { get; } = "Workfolders-C4A424C8-AE20-4277-9CA5-94629CEB1B86";
        public static string TabsState { get; } = "TabsState-9b9e6a36-013a-423c-9599-c6edc32a5b4f";

        /// <summary>Ключ к настройке, по которой результирующее множество обрабатывается в зависимости от расширений файлов. Блокируются все файлы, расширения которых находятся в списке, указанном в настройке </summary>
        public static string AutoBlockingFileExtensionsFeatureKey { get; } = "AutoBlockingFileExtensions-1bb027f4-7dd0-4aec-8c0d-cffe63bfcbb3";
        /// <summary>Ключ к настройке, по которой результирующее множество обрабатывается в зависимости от расширений файлов. Коммитятся все заблокированные файлы, расширения которых находятся в списке, указанном в настройке </summary>
        public static string AutoCommitingFileExtensionsFeatureKey { get; } = " AutoCommitingFileExtensions-2d0de5a1-f6c1-426e-b3e6-610dfb4b2666";
        /// <summary> Ключ к настройке, по которой результирующее множество не обрабатывается. Обрабатываются все файлы, расширения которых присутствуют в списке, указанном в настройке </summary>
        public static string AutoUpdatingFilesFeatureKey { get; } = "AutoUpdatingFileExtensions-6FB5DE6C-96B2-4F84-8650-7A2EB102EAC5";
        /// <summary>Ключ к настройке, по которой результирующее множество обрабатывается в зависимости от расширений файлов. Отмечаются файлы, расширения которых отсутствуют или находятся в списке, указанном в настройке </summary>
        public static string AutoPublishingExtensionsFeatureKey { get; } = "AutoPublishingExtensions-F6FF1869-DBC2-4253-A5AA-7B225D69E416";



        /// <summary>
        /// The trailing comment says this key holds the display settings for mail message
        /// attributes.
        /// </summary>
        public static string EmlAttributesDictionaryKeyFeatureKey { get; } = "EmlAttributesDictionary-354AB75D-A421-4836-A343-16FEC3014A4F"; // Настройки представления атрибутов отображения сообщений в формате ЭмЭл

        /// <summary>Ключ к настройке, задающей поведение автоматического заполнения полей 'организация', 'подразделение' и 'исполнитель'</summary>
        public static string DocsAutoFillFeatureKey { get; } = "DocsAutoFillFeatureKey-d19b557b-2109-4221-8970-794372039186";


        /// <summary>Ключ для настроек игнорируемых файлов и папок. в т.ч. по маскам (указан по умолчанию - TemporaryFileFiltering()) </summary>
        public static string TempFileMasksFeatureKey { get; } = "TempFileMasksFeatureKey-388BD8A4-E7C0-48DD-B235-8C05030CFCF3";


        /// <summary>
        /// Like the other keys, this is a get-only property whose initializer runs once, so every
        /// caller reads the same string instance.
        /// </summary>
        public static string ExportImportFeatureKey { get; } = "ExportImportFeatureKey-4697EA6F-E018-4989-929D-992D1176CC3C";

        /// <summary>
        /// The spelling in both the name and the value is part of the stored key; correcting it
        /// would stop existing settings from being found.
        /// </summary>
        public static string DigitalSinatureTitleFeatureKey { get; } = "DigitalSinatureTitleFeatureKey-481EFA14-B116-434A-BAD6-F90DB883DEC9";
    }
}
