/*
 * Gathers the string keys that name system settings. Each key is a static get-only property that
 * returns the same literal every time. Each literal is a readable prefix, a hyphen and a
 * GUID-formatted suffix, and the suffixes mix upper- and lower-case hex. Changing a literal
 * changes the key itself, while the property name is only how code refers to it.
 */
namespace Welletec.Pilot.Common
{
    public static class SystemSettingsKeys
    {
        /// <summary>
        /// This key and the next share the same suffix and differ only in their prefix.
        /// </summary>
        public static string FavoritesFeatureKey => "Favorites-880e609e-54f9-4463-9c5e-f2b742a944dc";
        public static string PilotStorageDriveLetter => "PilotStorageDriveLetter-880e609e-54f9-4463-9c5e-f2b742a944dc";

        public static string AgreementRolesFeatureKey => "AgreementRoles-0a782ccd-adb3-484f-8fb2-a6c58fc5a61d";
        public static string AlwaysShowTemplatesFeatureKey => "AlwaysShowTemplates-37599495-7C42-4913-BBE4-40D3BA699E92";
        public static string AnnotationStatusesFeatureKey => "AnnotationStatuses-BFCDFFBC-9F27-4071-B9C8-478F7A4BBC45";
        public static string TasksFiltersFeatureKey =>  "TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7";
        public static string MountedItemsList =>  "MountedItems-29eff31a-8bd2-40a2-bdac-c020db132c8b";
        public static string WorkfoldersList => "Workfolders-C4A424C8-AE20-4277-9CA5-94629CEB1B86";
        public static string TabsState => "TabsState-9b9e6a36-013a-423c-9599-c6edc32a5b4f";
        public static string AutoBlockingFileExtensionsFeatureKey => "AutoBlockingFileExtensions-1bb027f4-7dd0-4aec-8c0d-cffe63bfcbb3";
        /// <summary>
        /// The literal begins with a space, which is part of the key.
        /// </summary>
        public static string AutoCommitingFileExtensionsFeatureKey => " AutoCommitingFileExtensions-2d0de5a1-f6c1-426e-b3e6-610dfb4b2666";

        /// <summary>
        /// The prefix is AutoUpdatingFileExtensions, which differs from the property name.
        /// </summary>
        public static string AutoUpdatingFilesFeatureKey => "AutoUpdatingFileExtensions-6FB5DE6C-96B2-4F84-8650-7A2EB102EAC5";
        public static string AutoPublishingExtensionsFeatureKey => "AutoPublishingExtensions-F6FF1869-DBC2-4253-A5AA-7B225D69E416";

        public static string EmlAttributesDictionaryKeyFeatureKey => "EmlAttributesDictionary-354AB75D-A421-4836-A343-16FEC3014A4F";
        /// <summary>
        /// From here on, several prefixes end with FeatureKey, repeating the property name inside
        /// the value.
        /// </summary>
        public static string DocsAutoFillFeatureKey  => "DocsAutoFillFeatureKey-d19b557b-2109-4221-8970-794372039186";
        public static string TempFileMasksFeatureKey => "TempFileMasksFeatureKey-388BD8A4-E7C0-48DD-B235-8C05030CFCF3";
        public static string ExportImportFeatureKey => "ExportImportFeatureKey-4697EA6F-E018-4989-929D-992D1176CC3C";
        public static string DigitalSignatureTitleFeatureKey => "DigitalSignatureTitleFeatureKey-481EFA14-B116-434A-BAD6-F90DB883DEC9";
        public static string AdvancedSignatureFeatureKey => "AdvancedSignatureFeatureKey-D267127C-DCED-4DEC-B1A8-6E7A919E383D";
        //Максимальное количество символов для имени папки в проводнике при создании проекта
        public static string MaxLengthFolderNameProjectFeatureKey => "MaxLengthFolderNameProjectFeatureKey-E9C9A52C-93F7-4EDC-93FD-DA6A7F1872D2";

        /// <summary>
        /// Ключ настройки системы: шаблоны имён файлов по типам объектов.
        /// </summary>
        public static string FileNameTemplatesFeatureKey => "FileNameTemplatesFeatureKey-6B0E3F3A-2C7D-4F61-9B8E-5A4D1C2E7F90";

        // Named by the desktop client (038); the annotation filter key is the one the server's S20220315 writes.
        public static string AnnotationFilterFeatureKey => "AnnotationFilter-F151E782-6CEB-44AF-ADF1-AFB0A0FAB95E";
        /// <summary>
        /// This key has its own suffix, distinct from the annotation filter key above.
        /// </summary>
        public static string PersonalAnnotationFilterFeatureKey => "PersonalAnnotationFilter-A76BA4B2-0126-4BE3-82F5-B35AADEC7C86";
        public static string DocumentObserverFiltersFeatureKey => "DocumentObserverFilters-BC1B0919-F97F-4138-802F-B8770832C914";
        public static string TasksGroupingsFeatureKey => "TasksGroupings-1662221C-6203-49F0-B91B-C925E2E16ABE";
    }
}
