/*
 * Adds two metadata types under the coordination model: a search-sets folder type and a search-set
 * type that holds a name and an obligatory search request string. UpdateAsync reads the metadata
 * through the supplied selector and stops if no live coordination model type exists. It then makes
 * the view-points folder type a child of itself with a folder icon, and stops if the search-sets
 * folder type is already present. Otherwise it builds both types with the factory methods, links
 * model to folder to search set through Children ids, appends both types, raises the metadata
 * version and hands the object to the updater.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    /// <summary>
    /// - Добавление папки поисковых наборов и поискового набора
    /// </summary>
    public static class S20241203_BimSearchSetsAndViewPointsFolderChild
    {
        /// <summary>
        /// Type names are matched exactly against MType.Name, and only entries whose IsDeleted is
        /// false count.
        /// </summary>
        private const string BIM_COORDINATION_MODEL_TYPE = "bim_coordinationModel";
        private const string BIM_VIEW_POINTS_FOLDER_TYPE = "bim_viewPointsFolder";
        private const string BIM_SEARCH_SET_FOLDER_TYPE = "bim_searchSetsFolder";
        private const string BIM_SEARCH_SET_TYPE = "bim_searchSet";

        private const string SEARCH_REQUEST_ATTR_NAME = "searchRequest";
        private const string NAME_ATTR = "name";

        private const string FOLDER_TYPE_ICON = "folder.svg";
        private const string SEARCH_SET_TYPE_ICON = "search_set_type_icon.svg";
        private const string SEARCH_FOLDER_TYPE_ICON = "search_folder_type_icon.svg";

        /// <summary>
        /// Titles come in English and Russian pairs, and CyrillicHelper.IsCyrillic picks one member
        /// of each pair.
        /// </summary>
        private const string TITLE_ATTR = "Name";
        private const string TITLE_ATTR_RU = "Наименование";

        private const string SEARCH_SETS_FOLDER_TYPE_TITLE = "Search sets folder";
        private const string SEARCH_SETS_FOLDER_TYPE_TITLE_RU = "Папка поисковых наборов";

        private const string SEARCH_SET_TYPE_TITLE = "Search set";
        private const string SEARCH_SET_TYPE_TITLE_RU = "Поисковый набор";

        private const string SEARCH_REQUEST_ATTR_TITLE = "Search request";
        private const string SEARCH_REQUEST_ATTR_TITLE_RU = "Поисковый запрос";

        /// <summary>
        /// Fixed number this script reports as its own version; it is separate from
        /// metaData.Version, which the script increments when it saves.
        /// </summary>
        public static int Version => 20241203;

        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelector, Func<DMetadata, Task> metadataUpdater)
        {
            // A null result from the selector throws before anything is changed or saved.
            var metaData = await metadataSelector() ?? throw new Exception("Failed to read metadata.");

            // Without a live coordination model there is nothing to attach the new folder to, so
            // the script ends without calling the updater.
            var model = metaData.Types.FirstOrDefault(x => x.Name == BIM_COORDINATION_MODEL_TYPE && !x.IsDeleted);
            if (model == null)
                return;

            var viewPointsFolderType = metaData.Types.FirstOrDefault(x => x.Name == BIM_VIEW_POINTS_FOLDER_TYPE && !x.IsDeleted);
            // The Contains check keeps the self-link from being added a second time on a repeated
            // run.
            if (viewPointsFolderType != null && !viewPointsFolderType.Children.Contains(viewPointsFolderType.Id))
            {
                viewPointsFolderType.Children.Add(viewPointsFolderType.Id);

                viewPointsFolderType.Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON);
            }

            // The presence of a live search-sets folder type is taken as proof that the script
            // already ran, so the method returns before anything is created or saved.
            var searchFolderType = metaData.Types.FirstOrDefault(x => x.Name == BIM_SEARCH_SET_FOLDER_TYPE && !x.IsDeleted);
            if (searchFolderType != null)
                return; //Скрипт уже выполнялся

            var cyrilicHelper = new CyrillicHelper(metaData);

            // Types holds at least the coordination model here, so Max never sees an empty
            // sequence. Id and Sort maxima are taken separately, and pre-increment keeps each new
            // value above all existing ones. For example, with a max Id of 120 and a max Sort of
            // 40, the folder gets 121/41 and the search set gets 122/42.
            var maxId = metaData.Types.Max(x => x.Id);
            var maxOrder = metaData.Types.Max(x => x.Sort);
            var newSearchSetFolderType = CreateSearchSetsFolderType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            // The link is stored as a type id, which the factory has already set.
            model.Children.Add(newSearchSetFolderType.Id);

            var newSearchSetType = CreateSearchSetType(++maxId, ++maxOrder, cyrilicHelper.IsCyrillic);
            newSearchSetFolderType.Children.Add(newSearchSetType.Id);

            // Both types are appended only after their ids are assigned and linked; the single
            // updater call below saves them with the changed Children lists.
            metaData.Types.Add(newSearchSetFolderType);
            metaData.Types.Add(newSearchSetType);

            // The version is raised before the updater receives the metadata object.
            metaData.Version++;
            await metadataUpdater(metaData);
        }

        /// <summary>
        /// Builds a service, user-kind folder type without files that has only a name attribute.
        /// </summary>
        private static MType CreateSearchSetsFolderType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);
            
            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_SEARCH_SET_FOLDER_TYPE,
                Title = isCyrillic == true ? SEARCH_SETS_FOLDER_TYPE_TITLE_RU : SEARCH_SETS_FOLDER_TYPE_TITLE,
                Icon = IconLoader.LoadIcon(SEARCH_FOLDER_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
            };

            type.Attributes.Add(nameAttr);
            // Adding the type's own id to Children makes the folder type one of its own child
            // types, through the same Children relation that links the model to this folder.
            type.Children.Add(type.Id);

            return type;
        }

        /// <summary>
        /// The search set gets the name attribute (sort order 1, shown in the tree) and the request
        /// text (sort order 2, hidden from the tree); both are obligatory strings.
        /// </summary>
        private static MType CreateSearchSetType(int id, int order, bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);
            var searchRequestAttr = new MAttribute
            {
                Name = SEARCH_REQUEST_ATTR_NAME,
                Title = isCyrillic == true ? SEARCH_REQUEST_ATTR_TITLE_RU : SEARCH_REQUEST_ATTR_TITLE,
                Obligatory = true,
                Type = MAttrType.String,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 2,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_SEARCH_SET_TYPE,
                Title = isCyrillic == true ? SEARCH_SET_TYPE_TITLE_RU : SEARCH_SET_TYPE_TITLE,
                Icon = IconLoader.LoadIcon(SEARCH_SET_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
                Attributes = { nameAttr, searchRequestAttr },
            };

            return type;
        }

        /// <summary>
        /// Each call returns a new attribute object, so the two types never share an instance.
        /// </summary>
        private static MAttribute CreateNameAttribute(bool isCyrillic)
        {
            return new MAttribute
            {
                Name = NAME_ATTR,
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
    }
}
