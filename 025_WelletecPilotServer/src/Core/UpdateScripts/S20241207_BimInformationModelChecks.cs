/*
 * Adds four metadata types: an information model check journal folder under the coordination
 * model, and the journal type inside it with a name and five process-tracking attributes. It also
 * adds an analytic schema folder that holds an analytic schema type with a name and a description.
 * UpdateAsync reads the metadata and stops if no live coordination model exists or if the journal
 * type is already present. It then assigns ids and sort values above the current maxima, links
 * parents to children through Children ids, appends the types, raises the version and passes the
 * metadata to the updater. Each factory builds one type or attribute from the constants, and the
 * Cyrillic flag chooses its title.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;
namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    //Добавление папки схем анализа
    //Добавление папки журнала проверок моделей
    public static class S20241207_BimInformationModelChecks
    {
        /// <summary>
        /// These strings are compared exactly with MType.Name or used as MAttribute.Name values.
        /// </summary>
        private const string BIM_COORDINATION_MODEL_TYPE = "bim_coordinationModel";
        private const string BIM_ANALYTIC_SCHEMA = "bim_analyticSchema";
        private const string BIM_ANALYTIC_SCHEMA_FOLDER = "bim_analyticSchemaFolder";
        private const string BIM_INFORMATION_MODEL_CHECK = "bim_informationModelCheck";
        private const string BIM_INFORMATION_MODEL_CHECK_FOLDER = "bim_informationModelCheckFolder";

        /// <summary>
        /// Attribute names for the journal type, whose titles reuse the same strings.
        /// </summary>
        private const string BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_UPDATED = "updated";
        private const string BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_OPERATION_ID = "issuesDetectionOperationId";
        private const string BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_STATE = "issuesDetectionProcessState";
        private const string BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_LAST_ERROR = "issuesDetectionProcessLastError";
        private const string BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_START_DETECTION_AUTOMATICALLY = "startAutomatically";

        private const string BIM_OBJECT_ATTRIBUTE_NAME = "name";
        private const string BIM_OBJECT_ATTRIBUTE_DESCRIPTION = "description";

        private const string FOLDER_TYPE_ICON = "folder.svg";
        private const string ANALYTIC_TYPE_ICON = "analyticScheme.svg";
        private const string MODEL_CHECK_TYPE_ICON = "informationModelCheck.svg";

        /// <summary>
        /// English and Russian title pairs, chosen by CyrillicHelper.IsCyrillic.
        /// </summary>
        private const string BIM_ANALYTIC_SCHEMA_FOLDER_TITLE = "Analytic schema folder";
        private const string BIM_ANALYTIC_SCHEMA_FOLDER_TITLE_RU = "Папка схем анализа";

        private const string BIM_ANALYTIC_SCHEMA_TITLE = "Analytic schema";
        private const string BIM_ANALYTIC_SCHEMA_TITLE_RU = "Схема анализа";

        private const string BIM_INFORMATION_MODEL_CHECK_FOLDER_TITLE = "Information model check journal folder";
        private const string BIM_INFORMATION_MODEL_CHECK_FOLDER_TITLE_RU = "Папка журналов проверок информационной наполненности";

        private const string BIM_INFORMATION_MODEL_CHECK_TITLE = "Information model check journal";
        private const string BIM_INFORMATION_MODEL_CHECK_TITLE_RU = "Журнал проверок информационной наполненности";

        private const string TITLE_ATTR = "Name";
        private const string TITLE_ATTR_RU = "Имя";

        private const string DESCR_ATTR = "Description";
        private const string DESCR_ATTR_RU = "Описание";

        /// <summary>
        /// Fixed number this script reports; metaData.Version is the separate counter that is
        /// incremented before saving.
        /// </summary>
        public static int Version => 20241207;

        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelector, Func<DMetadata, Task> metadataUpdater)
        {
            // A null result from the selector throws before any change is made.
            var metaData = await metadataSelector() ?? throw new Exception("Failed to read metadata.");

            // Without a live coordination model the script returns without creating types or
            // saving.
            var coordModel = metaData.Types.FirstOrDefault(x => x.Name == BIM_COORDINATION_MODEL_TYPE && !x.IsDeleted);
            if (coordModel == null)
                return;

            // Only the journal type serves as the marker of an earlier run, and when it exists
            // none of the four types are added again.
            var informationModelCheckType = metaData.Types.FirstOrDefault(x => x.Name == BIM_INFORMATION_MODEL_CHECK && !x.IsDeleted);
            if (informationModelCheckType != null)
                return; //Скрипт уже выполнялся

            var cyrilicHelper = new CyrillicHelper(metaData);
            // The sequence is not empty because the coordination model was found in it. Ids and
            // sort values are handed out consecutively: with a max Id of 200 and a max Sort of 50,
            // the check folder gets 201/51, the check type 202/52, the schema folder 203/53 and
            // the schema type 204/54.
            var maxId = metaData.Types.Max(x => x.Id);
            var maxOrder = metaData.Types.Max(x => x.Sort); 

            var newCheckFolderType = CreateCheckFolderType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            // The parent stores only the child's id, which the factory has already set.
            coordModel.Children.Add(newCheckFolderType.Id);

            var newCheckType = CreateCheckType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            newCheckFolderType.Children.Add(newCheckType.Id);

            // In this method the schema folder receives the schema type as its child.
            var newAnalyticSchemaFolderType = CreateAnalyticSchemaFolderType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            var newAnalyticSchemaType = CreateAnalyticSchemaType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            newAnalyticSchemaFolderType.Children.Add(newAnalyticSchemaType.Id);

            // All four types are added after their ids are assigned, in the order they were
            // created.
            metaData.Types.Add(newCheckFolderType);
            metaData.Types.Add(newCheckType);
            metaData.Types.Add(newAnalyticSchemaFolderType);
            metaData.Types.Add(newAnalyticSchemaType);

            // The version is raised before the updater receives the metadata.
            metaData.Version++;
            await metadataUpdater(metaData);
        }

        /// <summary>
        /// Builds a service, user-kind folder type without files, with a generic folder icon and
        /// only a name attribute.
        /// </summary>
        private static MType CreateAnalyticSchemaFolderType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_ANALYTIC_SCHEMA_FOLDER,
                Title = isCyrillic == true ? BIM_ANALYTIC_SCHEMA_FOLDER_TITLE_RU : BIM_ANALYTIC_SCHEMA_FOLDER_TITLE,
                Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
            };

            type.Attributes.Add(nameAttr);
            // The type's own id goes into Children, so the folder type is listed as one of its own
            // child types.
            type.Children.Add(type.Id);

            return type;
        }

        /// <summary>
        /// The name comes first (sort order 1, obligatory, shown in the tree) and the description
        /// second (sort order 2, optional).
        /// </summary>
        private static MType CreateAnalyticSchemaType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);
            var descrAttr = CreateDescripotionAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_ANALYTIC_SCHEMA,
                Title = isCyrillic == true ? BIM_ANALYTIC_SCHEMA_TITLE_RU : BIM_ANALYTIC_SCHEMA_TITLE,
                Icon = IconLoader.LoadIcon(ANALYTIC_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
                Attributes = { nameAttr, descrAttr},
            };

            return type;
        }

        /// <summary>
        /// Same layout as the schema folder type, differing only in name and title.
        /// </summary>
        private static MType CreateCheckFolderType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_INFORMATION_MODEL_CHECK_FOLDER,
                Title = isCyrillic == true ? BIM_INFORMATION_MODEL_CHECK_FOLDER_TITLE_RU : BIM_INFORMATION_MODEL_CHECK_FOLDER_TITLE,
                Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
            };

            type.Attributes.Add(nameAttr);
            type.Children.Add(type.Id);

            return type;
        }
        /// <summary>
        /// Six attributes in display order 1 to 6: name, operation id, process state, updated time,
        /// auto-start setting and last error. Only the name is obligatory, and only the name shows
        /// in the tree.
        /// </summary>
        private static MType CreateCheckType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);
            var issueIdAttr = CreateIssueOperationIdAttribute(isCyrillic);
            var issueStatAttr = CreateIssueSatateAttribute(isCyrillic);
            var updatedAttr = CreateUpdatedAttribute(isCyrillic);
            var autoAttr = CreateAutoAttribute(isCyrillic);
            var errorAttr = CreateErrorAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_INFORMATION_MODEL_CHECK,
                Title = isCyrillic == true ? BIM_INFORMATION_MODEL_CHECK_TITLE_RU : BIM_INFORMATION_MODEL_CHECK_TITLE,
                Icon = IconLoader.LoadIcon(MODEL_CHECK_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
                Attributes = { nameAttr, issueIdAttr, issueStatAttr, updatedAttr, autoAttr, errorAttr },
            };

            return type;
        }

        /// <summary>
        /// Returns a new object on each call, so each type owns its own name attribute.
        /// </summary>
        private static MAttribute CreateNameAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_OBJECT_ATTRIBUTE_NAME,
                Title = isCyrillic == true ? TITLE_ATTR_RU : TITLE_ATTR,
                Obligatory = true,
                Type = MAttrType.String,
                DisplayHeight = 1,
                ShowInTree = true,
                DisplaySortOrder = 1,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// Optional string with a DisplayHeight of 2, while every other attribute built here uses
        /// 1.
        /// </summary>
        private static MAttribute CreateDescripotionAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_OBJECT_ATTRIBUTE_DESCRIPTION,
                Title = isCyrillic == true ? DESCR_ATTR_RU : DESCR_ATTR,
                Obligatory = false,
                Type = MAttrType.String,
                DisplayHeight = 2,
                ShowInTree = false,
                DisplaySortOrder = 2,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// Optional string whose title is the attribute name itself in either language.
        /// </summary>
        private static MAttribute CreateIssueOperationIdAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_OPERATION_ID,
                Title = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_OPERATION_ID,
                Obligatory = false,
                Type = MAttrType.String,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 2,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// Integer-typed state value; this script does not define which numbers it takes.
        /// </summary>
        private static MAttribute CreateIssueSatateAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_STATE,
                Title = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_STATE,
                Obligatory = false,
                Type = MAttrType.Integer,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 3,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// DateTime-typed value, also titled by its own name.
        /// </summary>
        private static MAttribute CreateUpdatedAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_UPDATED,
                Title = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_UPDATED,
                Obligatory = false,
                Type = MAttrType.DateTime,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 4,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// The auto-start setting is stored as an Integer attribute rather than a string.
        /// </summary>
        private static MAttribute CreateAutoAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_START_DETECTION_AUTOMATICALLY,
                Title = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_START_DETECTION_AUTOMATICALLY,
                Obligatory = false,
                Type = MAttrType.Integer,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 5,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }

        /// <summary>
        /// Optional string at sort order 6, the last of the journal type's attributes.
        /// </summary>
        private static MAttribute CreateErrorAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_LAST_ERROR,
                Title = BIM_INFORMATION_MODEL_CHECK_ATTRIBUTE_ISSUES_DETECTION_PROCESS_LAST_ERROR,
                Obligatory = false,
                Type = MAttrType.String,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 6,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
        }
    }
}
