/*
 * Three update scripts, each with a Version number and a static UpdateAsync that works only
 * through the commands and delegates its caller passes in. The first reads a list of logins from
 * one command. For each login it keeps the lowest-Id undeleted person, flags the rest deleted and
 * renames every deleted holder of that login with a numbered suffix. It runs the index command
 * last. The other two load the metadata once through a selector, edit its types in memory, raise
 * metadata.Version and hand the whole object to an updater.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public class S20250214_ClearDuplicatesPeopleAndAddIndexOnLogin
    {
        public static int Version { get { return 20250214; } }

        /// <summary>
        /// searchLoginsDuplicate must return a column named login. getIdByLogin must return a
        /// column named id and take the login as its first parameter. personFinder returns a person
        /// together with a user name, and personUpdater receives the renamed person with that user
        /// name.
        /// </summary>
        public static async Task UpdateAsync(
            System.Data.Common.DbCommand searchLoginsDuplicate,
            System.Data.Common.DbCommand getIdByLogin,
            System.Data.Common.DbCommand createUniqueIndexOnPeopleTable,
            System.Data.Common.DbConnection connection,
            Func<int, Task<(DPerson Person, string UserName)>> personFinder,
            Func<DPerson, string, Task> personUpdater)
        {
            var duplicatesLoginsList = new List<string>();

            searchLoginsDuplicate.CommandType = System.Data.CommandType.Text;
            // A NULL login would make the string cast below throw InvalidCastException, which
            // stops the script before any person is changed.
            using (var reader = await searchLoginsDuplicate.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    duplicatesLoginsList.Add((string)reader["login"]);
                }
            }

            // All logins are read and that reader is closed before this loop starts, so only one
            // reader is open on the connection at a time.
            foreach (var login in duplicatesLoginsList)
            {
                var peoplesId = new List<int>();

                // The same command and its first parameter are reused for every login; only the
                // bound value changes.
                getIdByLogin.Parameters[0].Value = login;

                using (var reader = await getIdByLogin.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        // Convert.ToInt32 accepts any numeric column type, such as a 64-bit id,
                        // but throws on values outside the int range.
                        peoplesId.Add(Convert.ToInt32(reader["id"]));
                    }
                }

                var persons = new List<DPerson>();
                // personFinder is awaited once per id, in the order the ids were read, so persons
                // keeps that order.
                foreach (var item in peoplesId)
                {
                    var person = await personFinder(item);
                    persons.Add(person.Person);
                }

                var duplicates = persons.Where(x => peoplesId.Contains(x.Id)).ToList();
                // People already marked deleted are left as they are here; only the undeleted ones
                // compete to keep the login.
                var duplicatesNotDeleted = duplicates.Where(x => x.IsDeleted == false).ToList();

                if (duplicatesNotDeleted.Count() > 1)
                {
                    if (duplicates.Select(x => x.IsDeleted == false).Count() > 1)
                    {
                        // The undeleted person with the smallest Id keeps the login, and each
                        // other one is only flagged in memory. Example: undeleted ids 7, 3 and 9
                        // leave 3 untouched and flag 7 and 9.
                        foreach (var item in duplicatesNotDeleted.OrderBy(x => x.Id).Skip(1))
                        {
                            item.IsDeleted = true;
                        }
                    }
                }

                // The suffix counter restarts at 0 for every login, so suffixes are distinct only
                // within one login.
                var i = 0;
                // This takes every deleted person of the login, including those already deleted
                // before this run, so they are renamed too.
                var updatedDeletedPersons = duplicates.Where(x => x.IsDeleted == true).ToList();
                var loginBuilder = new System.Text.StringBuilder();
                
                foreach (var updatedPerson in updatedDeletedPersons)
                {
                    // The person is looked up again only to get the user name passed to
                    // personUpdater; the object saved is updatedPerson.
                    var person = await personFinder(updatedPerson.Id);

                    loginBuilder.Append(updatedPerson.Login);
                    loginBuilder.Append($"_deleted_{i}");

                    // Example: flagged ids 7 and 9, read in that order for login ivan, become
                    // ivan_deleted_0 and ivan_deleted_1.
                    updatedPerson.Login = loginBuilder.ToString();
                    loginBuilder.Clear();

                    i++;

                    await personUpdater(updatedPerson, person.UserName);
                }
            }

            // Runs once, after every login in the list has been processed and its renamed people
            // saved.
            await createUniqueIndexOnPeopleTable.ExecuteNonQueryAsync();
        }
    }

    public class S20250228_AddFigureRemarkKind
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20250228_AddFigureRemarkKind));

        public static int Version => 20250228;

        private const string DOCUMENT_ISSUE_TYPE = "doc_issue";
        private const string DOCUMENT_REMARK_TYPE = "doc_remark";

        private const string REMARKS_LIST_ELEMENT_NAME = "Remarks";
        private const string REMARK_ELEMENT_NAME = "Remark";

        private const string REMARK_KIND_ATTRIBUTE_NAME = "Kind";
        private const string REMARK_COLOR_ATTRIBUTE_NAME = "Color";

        private const string NEW_REMARK_KIND_ATTRIBUTE_VALUE = "Figure";
        private const string NEW_REMARK_COLOR_ATTRIBUTE_VALUE = "#FF5BB2FF";

        private const string NEW_ISSUE_COLOR_ATTRIBUTE_VALUE = "#FFFFF5BA";

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelector,
            Func<DMetadata, Task> metadataUpdater)
        {
            // Null metadata stops the script with an exception before anything is saved.
            var metadata = await metadataSelector() ?? throw new Exception("Failed to read metadata.");
            var isMetadataChanged = false;

            // Only the first undeleted type with this name is edited; if none exists, this part is
            // skipped.
            var issueMetadataType = metadata.Types.FirstOrDefault(x => x.Name == DOCUMENT_ISSUE_TYPE && !x.IsDeleted);
            if (issueMetadataType != null)
            {
                var remarkConfiguration = RemarksConfiguration.Parse(issueMetadataType.Configuration, Logger);
                if (remarkConfiguration != null)
                {
                    // The Figure kind is added only when none of the parsed kinds already has that
                    // name, so an existing Figure entry is left alone.
                    if (remarkConfiguration.Kinds.All(x => x.Kind != NEW_REMARK_KIND_ATTRIBUTE_VALUE))
                    {
                        // Issue types get the issue colour and the remark type below gets a
                        // different colour. Both new entries carry the same Kind value.
                        var figureKindElement = new XElement(REMARK_ELEMENT_NAME,
                            new XAttribute(REMARK_KIND_ATTRIBUTE_NAME, NEW_REMARK_KIND_ATTRIBUTE_VALUE),
                            new XAttribute(REMARK_COLOR_ATTRIBUTE_NAME, NEW_ISSUE_COLOR_ATTRIBUTE_VALUE));

                        var remarkConfigurationXml = ParseXml(issueMetadataType.Configuration);

                        // Element looks only at direct children, so the Remarks list must sit
                        // directly under the root of the configuration. AddFirst puts the new kind
                        // ahead of the existing ones.
                        remarkConfigurationXml.Element(REMARKS_LIST_ELEMENT_NAME)
                            .AddFirst(figureKindElement);

                        // The configuration string is replaced by the serialised tree, which
                        // XElement.ToString writes with indentation.
                        issueMetadataType.Configuration = remarkConfigurationXml.ToString();
                        isMetadataChanged = true;
                    }
                }
            }

            var remarkType = metadata.Types.FirstOrDefault(x => x.Name == DOCUMENT_REMARK_TYPE && !x.IsDeleted);
            if (remarkType != null)
            {
                var remarkConfiguration = RemarksConfiguration.Parse(remarkType.Configuration, Logger);
                if (remarkConfiguration != null)
                {
                    if (remarkConfiguration.Kinds.All(x => x.Kind != NEW_REMARK_KIND_ATTRIBUTE_VALUE))
                    {
                        var figureKindElement = new XElement(REMARK_ELEMENT_NAME, new XAttribute(REMARK_KIND_ATTRIBUTE_NAME, NEW_REMARK_KIND_ATTRIBUTE_VALUE),
                            new XAttribute(REMARK_COLOR_ATTRIBUTE_NAME, NEW_REMARK_COLOR_ATTRIBUTE_VALUE));

                        var remarkConfigurationXml = ParseXml(remarkType.Configuration);

                        remarkConfigurationXml.Element(REMARKS_LIST_ELEMENT_NAME)
                            .AddFirst(figureKindElement);

                        remarkType.Configuration = remarkConfigurationXml.ToString();
                        isMetadataChanged = true;
                    }
                }
            }

            // The version is raised and the metadata saved only if at least one type got the new
            // kind, so a run with nothing to add writes nothing.
            if (isMetadataChanged)
            {
                metadata.Version++;
                await metadataUpdater(metadata);
            }
        }

        /// <summary>
        /// Any parse failure is caught and reported as null rather than as an exception.
        /// </summary>
        public static XElement ParseXml(string configuration)
        {
            try
            {
                return XElement.Parse(configuration);
            }
            catch
            {
                return null;
            }
        }
    }

    public static class S20250317_BimFolders
    {
        private const string BIM_COORDINATION_MODEL_TYPE = "bim_coordinationModel";
        private const string BIM_COORDINATION_MODEL_FOLDER_TYPE = "bim_modelPartFolder";
        private const string BIM_MODEL_PART = "bim_modelPart";
        private const string BIM_OTHER_3D_MODEL = "bim_modelPart_other3Dmodel";
        private const string BIM_POINT_CLOUD = "bim_modelPart_pointCloud";

        private const string NAME_ATTR = "name";
        private const string FOLDER_TYPE_ICON = "folder.svg";
        private const string TITLE_ATTR = "Name";
        private const string TITLE_ATTR_RU = "Наименование";

        private const string BIM_COORDINATION_MODEL_FOLDER_TYPE_TITLE = "Model part folder";
        private const string BIM_COORDINATION_MODEL_FOLDER_TYPE_TITLE_RU = "Папка частей консолидированной модели";

        private const string BIM_CLASH_DETECTION_JOURNAL_TYPE = "bim_clashDetectionJournal";
        private const string BIM_CLASH_DETECTION_JOURNAL_FOLDER_TYPE = "bim_modelCheckerJournalsFolder";

        private const string BIM_VIEW_POINS_FOLDER_TYPE = "bim_viewPointsFolder";
        private const string BIM_VIEW_POINS_TYPE = "bim_viewPoint";

        private const string BIM_MODEL_CHECKER_JOURNAL_TYPE = "bim_informationModelCheck";
        private const string BIM_MODEL_CHECKER_JOURNAL_FOLDER_TYPE = "bim_informationModelCheckFolder";

        private const string BIM_ANALYTIC_SCHEMA_TYPE = "bim_analyticSchema";
        private const string BIM_ANALYTIC_SCHEMA_FOLDER_TYPE = "bim_analyticSchemaFolder";

        public static int Version => 20250317;

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelector,
            Func<DMetadata, Task> metadataUpdater)
        {
            var metadata = await metadataSelector();
            if (metadata == null)
            {
                throw new System.Exception("Failed to read metadata.");
            }

            var modelType = metadata.Types.FirstOrDefault(x => x.Name == BIM_COORDINATION_MODEL_TYPE && !x.IsDeleted);
            var modelPartType = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_PART && !x.IsDeleted);

            var nativeType = metadata.Types.FirstOrDefault(x => x.Name == BIM_OTHER_3D_MODEL && !x.IsDeleted);
            var pointCloudType = metadata.Types.FirstOrDefault(x => x.Name == BIM_POINT_CLOUD && !x.IsDeleted);

            // Without the coordination model type or the model part type, nothing is changed or
            // saved. The other two part types are optional.
            if (modelType == null || modelPartType == null)
            {
                return;
            }

            // IsCyrillic chooses between the Russian and English titles for every type and
            // attribute created below.
            var transliterator = new CyrillicHelper(metadata);

            // Types holds at least modelType here, so Max cannot fail on an empty list. New ids
            // and sort values start one above the current maximums: with a largest Id of 42 and a
            // largest Sort of 17, the new folder gets 43 and 18.
            var newId = metadata.Types.Max(x => x.Id);
            var order = metadata.Types.Max(x => x.Sort);

            var modelPartFolderType = metadata.Types.FirstOrDefault(x => x.Name == BIM_COORDINATION_MODEL_FOLDER_TYPE && !x.IsDeleted);
            // The folder type is created only if no undeleted one exists; an existing folder keeps
            // its current children.
            if (modelPartFolderType == null)
            {
                modelPartFolderType = CreateModelPartFolderType(++newId, ++order, transliterator.IsCyrillic);
                modelPartFolderType.Children.Add(modelPartType.Id);

                if (nativeType != null)
                {
                    modelPartFolderType.Children.Add(nativeType.Id);
                }

                if (pointCloudType != null)
                {
                    modelPartFolderType.Children.Add(pointCloudType.Id);
                }

                // The model type lists the folder as a child, and the folder lists the part types,
                // so parts sit one level below the folder.
                modelType.Children.Add(modelPartFolderType.Id);
                metadata.Types.Add(modelPartFolderType);
            }

            var clashDetectionJournalType = metadata.Types.FirstOrDefault(x => x.Name == BIM_CLASH_DETECTION_JOURNAL_TYPE && !x.IsDeleted);
            var clashDetectionJournalFolderType = metadata.Types.FirstOrDefault(x => x.Name == BIM_CLASH_DETECTION_JOURNAL_FOLDER_TYPE && !x.IsDeleted);
            // A folder that already lists its own Id among its children is treated as done, so
            // this block runs at most once for a given folder type.
            if (clashDetectionJournalFolderType != null && clashDetectionJournalType != null &&
                !clashDetectionJournalFolderType.Children.Contains(clashDetectionJournalFolderType.Id))
            {
                var nameAttribute = CreateNameAttribute(transliterator.IsCyrillic);
                clashDetectionJournalFolderType.Attributes.Add(nameAttribute);
                clashDetectionJournalFolderType.Children.Add(clashDetectionJournalFolderType.Id);
                clashDetectionJournalFolderType.Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON);
            }

            var journalJournalType = metadata.Types.FirstOrDefault(x => x.Name == BIM_VIEW_POINS_TYPE && !x.IsDeleted);
            var journalFolderType = metadata.Types.FirstOrDefault(x => x.Name == BIM_VIEW_POINS_FOLDER_TYPE && !x.IsDeleted);
            if (journalFolderType != null && journalJournalType != null)
            {
                // Here the name attribute is looked up by name first, so a repeated run does not
                // add a second one.
                var hasNameAttr = journalFolderType.Attributes.Any(x => x.Name == NAME_ATTR);
                if (!hasNameAttr)
                {
                    var nameAttribute = CreateNameAttribute(transliterator.IsCyrillic);
                    journalFolderType.Attributes.Add(nameAttribute);
                }
            }

            // Unlike the figure-remark script, this raises the version and saves on every run that
            // gets past the early return, even when no step changed anything.
            metadata.Version++;
            await metadataUpdater(metadata);
        }

        /// <summary>
        /// Id and order come from the caller's counters, so the caller must pass values not already
        /// used by other types.
        /// </summary>
        private static MType CreateModelPartFolderType(int id, int order, bool isCyrillic)
        {
            var nameAttribute = CreateNameAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_COORDINATION_MODEL_FOLDER_TYPE,
                Title = isCyrillic ? BIM_COORDINATION_MODEL_FOLDER_TYPE_TITLE_RU : BIM_COORDINATION_MODEL_FOLDER_TYPE_TITLE,
                Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = false,
                IsProject = false
            };

            type.Attributes.Add(nameAttribute);
            // The folder lists its own Id among its children, the same self-reference the clash
            // detection journal folder is given above.
            type.Children.Add(type.Id);

            return type;
        }

        /// <summary>
        /// Returns a new attribute on each call, so each type gets its own instance. It is a
        /// required string named name, with display height 1, shown in the tree, first in sort
        /// order and with no uniqueness rule.
        /// </summary>
        private static MAttribute CreateNameAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = NAME_ATTR,
                Title = isCyrillic ? TITLE_ATTR_RU : TITLE_ATTR,
                Obligatory = true,
                Type = MAttrType.String,
                DisplayHeight = 1,
                ShowInTree = true,
                DisplaySortOrder = 1,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique
            };
        }
    }
}
