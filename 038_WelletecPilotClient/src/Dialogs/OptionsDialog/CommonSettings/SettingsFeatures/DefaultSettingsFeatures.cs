/*
 * Builds the default list of common settings features for the options dialog and exposes their
 * keys, each read through to the shared system settings key class. GetFeatures creates three
 * search expression contexts and wraps them, along with a grouping view model, in editor controls.
 * It then pairs each key with a localized title and, for some features, an editor. It also
 * converts between a separator-joined string and a set of GUIDs, using the GuidListSettings
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Welletec.Pilot.Client.DocumentExplorer;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures
{
    public static class DefaultSettingsFeatures
    {
        public static List<ISettingsFeature2> GetFeatures(IContextWrapper context, IDialogService dialogService)
        {
            // The as-cast and null-conditional yield an empty label, rather than an exception,
            // when there is no current application or it doesn't implement the provider interface.
            // The label is then inserted into the drive letter title by string.Format.
            var driveLabel = (Application.Current as IApplicationSettingsProvider)?.DriveLabel ?? string.Empty;

            // Each search context is built once and given to one filters editor, so task,
            // annotation and document observer filters each work with their own expression
            // context.
            var nextTaskSearchContext = new NextTaskSearchExpressionContext(context, dialogService);
            var annotationSearchContext = new AnnotationSearchExpressionContext(context, dialogService);
            var documentObserverSearchContext = new DocumentFiltrationSearchExpressionContext(context, dialogService);
            // The three filter editors and the groupings editor are the only controls built here.
            // Each gets its DataContext at construction, so it is ready before the features list
            // is returned.
            var taskFiltersEditor = new CommonTaskFiltersEditor
            {
                DataContext = new CommonTaskFiltersEditorViewModel(context, dialogService, nextTaskSearchContext)
            };
            var commonTaskGroupingsEditor = new CommonTaskGroupingsEditor
            {
                DataContext = new CommonTaskGroupingsEditorViewModel(context, dialogService)
            };
            // The same editor class is reused for annotation filters; only the search context
            // handed to its view model differs.
            var annotationFiltersEditor = new CommonTaskFiltersEditor()
            {
                DataContext = new CommonTaskFiltersEditorViewModel(
                    context,
                    dialogService,
                    annotationSearchContext)
            };
            var documentObserverFiltersEditor = new CommonTaskFiltersEditor()
            {
                DataContext = new CommonTaskFiltersEditorViewModel(
                    context,
                    dialogService,
                    documentObserverSearchContext)
            };

            // The order of this list is the order in which the features are returned. A new
            // feature needs both a key property below and an entry here.
            return new List<ISettingsFeature2>
            {
                new SettingsFeature(FavoritesFeatureKey, Resources.FavoritesSettingsGroupTitle, null),
                new SettingsFeature(PilotStorageDriveLetter,
                    string.Format(Resources.PilotStorageDriveLetterGroupTitle, driveLabel), null),
                new PilotStorageMaxLengthFolderNameProjectFeature(PilotStorageMaxLengthFolderNameProjectFeatureKey,
                    Resources.PilotStorageMaxLengthFolderName, null),
                new SettingsFeature(MountedItemsKey, Resources.MountedItemsSettingsGroupTitle, null),
                new SettingsFeature(WorkfoldersListKey, Resources.WorkfoldersListTitle, null),
                new SettingsFeature(AutoBlockingFilesFeatureKey, Resources.AutoLockingFileExtensionsSettingsGroupTitle,
                    null),
                new SettingsFeature(AutoCommitingFilesFeatureKey,
                    Resources.AutoCommitingFileExtensionsSettingsGroupTitle, null),
                new BooleanSettingsFeature(AutoUpdatingFilesFeatureKey,
                    Resources.AutoUpdatingFileExtensionsSettingsGroupTitle, Resources.EnableAutoUpdating),
                new SettingsFeature(AutoPublishingFeatureKey, Resources.AutoPublishingFileExtensionsSettingsGroupTitle,
                    null),
                new SettingsFeature(EmlAttributesDictionaryKey,
                    Resources.EmlAttributesDictionarySettingsTitle,
                    null),
                new SettingsFeature(DocsAutoFillFeatureKey,
                    Resources.DocsAutoFillSettingsGroupTitle,
                    null),
                new SettingsFeature(TempFileMasksFeatureKey,
                    Resources.TempFilesMasksTitle,
                    null),
                new CommonTaskFiltersSettingsFeature(TasksFiltersFeatureKey, Resources.DefaultTaskFiltersTitle, taskFiltersEditor),
                new CommonTaskFiltersSettingsFeature(AnnotationFiltersFeatureKey, Resources.DefaultAnnoatationFiltersTitle, annotationFiltersEditor),
                new ExportImportSettings(ExportImportFeatureKey, Resources.ExportImportSettingsTitle, null),
                new FileNameTemplatesSettings(FileNameTemplatesFeatureKey, Resources.FileNameTemplatesSettingsTitle, null),
                new SettingsFeature(DigitalSignatureTitleFeatureKey, Resources.DigitalSinatureFeatureTitle,null),
                new CommonTaskGroupingsSettingsFeature(TasksGroupingsFeatureKey, Resources.DefaultTasksGroupingsTitle, commonTaskGroupingsEditor),
                new AdvancedSignatureSettings(AdvancedSignatureFeatureKey, Resources.AdvancedSignatureProperties, null),
                new CommonTaskFiltersSettingsFeature(DocumentObserverFiltersFeatureKey, Resources.DefaultDocumentObserverFiltersTitle, documentObserverFiltersEditor)
            };
        }

        /// <summary>
        /// Each key is an expression-bodied getter, so it reads the SystemSettingsKeys value on
        /// every access. Some local names differ from the underlying key, e.g.
        /// PilotStorageMaxLengthFolderNameProjectFeatureKey reads
        /// MaxLengthFolderNameProjectFeatureKey.
        /// </summary>
        public static string FavoritesFeatureKey => SystemSettingsKeys.FavoritesFeatureKey;

        public static string PilotStorageDriveLetter => SystemSettingsKeys.PilotStorageDriveLetter;

        public static string PilotStorageMaxLengthFolderNameProjectFeatureKey => SystemSettingsKeys.MaxLengthFolderNameProjectFeatureKey;

        public static string MountedItemsKey => SystemSettingsKeys.MountedItemsList;

        public static string WorkfoldersListKey => SystemSettingsKeys.WorkfoldersList;

        public static string AgreementRolesFeatureKey => SystemSettingsKeys.AgreementRolesFeatureKey;

        /// <summary>
        /// The Obsolete attribute makes any use of this key raise a warning at build time. This key
        /// has no entry in the GetFeatures list.
        /// </summary>
        [Obsolete]
        public static string AnnotationStatusesFeatureKey => SystemSettingsKeys.AnnotationStatusesFeatureKey;

        public static string TasksFiltersFeatureKey => SystemSettingsKeys.TasksFiltersFeatureKey;

        public static string AlwaysShowTemplatesFeatureKey => SystemSettingsKeys.AlwaysShowTemplatesFeatureKey;

        public static string TasksGroupingsFeatureKey => SystemSettingsKeys.TasksGroupingsFeatureKey;

        public static string AnnotationFiltersFeatureKey => SystemSettingsKeys.AnnotationFilterFeatureKey;

        public static string TabsState => SystemSettingsKeys.TabsState;

        public static string AutoBlockingFilesFeatureKey => SystemSettingsKeys.AutoBlockingFileExtensionsFeatureKey;

        public static string AutoCommitingFilesFeatureKey => SystemSettingsKeys.AutoCommitingFileExtensionsFeatureKey;

        public static string AutoUpdatingFilesFeatureKey => SystemSettingsKeys.AutoUpdatingFilesFeatureKey;

        public static string AutoPublishingFeatureKey => SystemSettingsKeys.AutoPublishingExtensionsFeatureKey;

        public static string EmlAttributesDictionaryKey => SystemSettingsKeys.EmlAttributesDictionaryKeyFeatureKey;

        public static string DocsAutoFillFeatureKey => SystemSettingsKeys.DocsAutoFillFeatureKey;

        public static string TempFileMasksFeatureKey => SystemSettingsKeys.TempFileMasksFeatureKey;

        public static string ExportImportFeatureKey => SystemSettingsKeys.ExportImportFeatureKey;

        public static string FileNameTemplatesFeatureKey => SystemSettingsKeys.FileNameTemplatesFeatureKey;

        public static string DigitalSignatureTitleFeatureKey => SystemSettingsKeys.DigitalSignatureTitleFeatureKey;

        public static string AdvancedSignatureFeatureKey => SystemSettingsKeys.AdvancedSignatureFeatureKey;

        public static string DocumentObserverFiltersFeatureKey => SystemSettingsKeys.DocumentObserverFiltersFeatureKey;

        /// <summary>
        /// Null input gives an empty set. Pieces that fail Guid.TryParse, such as the empty piece
        /// after a trailing separator, are skipped. Because the result is a HashSet, duplicates
        /// collapse: two copies of one GUID plus a trailing separator give a set of one.
        /// </summary>
        public static HashSet<Guid> ParseGuidList(string settings)
        {
            var result = new HashSet<Guid>();

            if (settings == null)
                return result;

            // Convert.ToChar requires the separator to be a single character. If it is a string of
            // any other length, this line throws FormatException.
            var splittedIds = settings.Split(Convert.ToChar(GuidListSettings.Separator));

            foreach (var idString in splittedIds)
            {
                if (Guid.TryParse(idString, out var id))
                    result.Add(id);
            }

            return result;
        }

        /// <summary>
        /// Writes each GUID in its default hyphenated form followed by the separator, so non-empty
        /// output always ends with a separator and empty input yields an empty string.
        /// ParseGuidList accepts that trailing separator because the empty last piece fails
        /// TryParse. Order follows enumeration, and duplicates are kept.
        /// </summary>
        public static string GuidListToString(IEnumerable<Guid> guids)
        {
            var sb = new StringBuilder();
            foreach (var guid in guids)
            {
                sb.AppendFormat("{0}{1}", guid, GuidListSettings.Separator);
            }
            return sb.ToString();
        }
    }
}
