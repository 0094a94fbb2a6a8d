/*
 * Adds a style folder type and a style type beneath the BIM coordination model type in the
 * metadata. UpdateAsync exits without writing when no live coordination model type exists or when
 * a live style type is already present, so reruns change nothing. Otherwise it takes new ids and
 * sort values from the current maxima. It links the coordination model to the folder and the
 * folder to the style type through Children, appends both types, raises the version and writes the
 * metadata.
 */
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public static class S20260520_BimStylesTypes
    {
        private const string BIM_COORDINATION_MODEL_TYPE = "bim_coordinationModel";
        private const string BIM_STYLE_TYPE = "bim_style";
        private const string BIM_STYLE_FOLDER_TYPE = "bim_styleFolder";
        private const string DEFAULT_STYLE_ATTR_NAME = "defaultStyle";
        private const string NAME_ATTR = "name";
        private const string FOLDER_TYPE_ICON = "folder.svg";
        private const string STYLE_TYPE_ICON = "bim_style_type_icon.svg";
        
        private const string TITLE_ATTR = "Name";
        private const string TITLE_ATTR_RU = "Наименование";

        private const string BIM_STYLE_TITLE = "Style";
        private const string BIM_STYLE_TITLE_RU = "Стиль";

        private const string BIM_STYLE_FOLDER_TITLE = "Style folder";
        private const string BIM_STYLE_FOLDER_TITLE_RU = "Папка стилей";

        private const string BIM_STYLE_DEFAULT_ATTR_TITLE = "Default Style";
        private const string BIM_STYLE_DEFAULT_ATTR_TITLE_RU = "Стиль по умолчанию";

        public static int Version => 20260520;

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelector,
            Func<DMetadata, Task> metadataUpdater)
        {
            var metadata = await metadataSelector();
            if (metadata == null)
                throw new Exception("Failed to read metadata.");

            // Types marked deleted are ignored in both existence checks.
            var bimCoordinationModelType = metadata.Types.FirstOrDefault(x => x.Name == BIM_COORDINATION_MODEL_TYPE && !x.IsDeleted);
            if (bimCoordinationModelType == null)
                return;

            var existsBimStyleType = metadata.Types.FirstOrDefault(x => x.Name == BIM_STYLE_TYPE && !x.IsDeleted) != null;
            if (existsBimStyleType)
            {
                return;
            }

            var cyrillicHelper = new CyrillicHelper(metadata);

            // The maxima include deleted types, so new ids stay above every id in the list. With
            // both maxima at 50, the folder gets id and sort 51 and the style type gets 52.
            var lastTypeId = metadata.Types.Max(t => t.Id);
            var currentSort = metadata.Types.Max(t => t.Sort);

            lastTypeId += 1;
            currentSort += 1;
            var bimStyleFolderType = CreateStyleFolderType(lastTypeId, currentSort, cyrillicHelper.IsCyrillic);
            // The folder becomes a child of the coordination model, and it is appended to Types
            // ahead of the style type whose id it lists.
            bimCoordinationModelType.Children.Add(bimStyleFolderType.Id);

            lastTypeId += 1;
            currentSort += 1;
            var bimStyleType = CreateBimType(lastTypeId, currentSort, cyrillicHelper.IsCyrillic);
            bimStyleFolderType.Children.Add(bimStyleType.Id);

            metadata.Types.Add(bimStyleFolderType);
            metadata.Types.Add(bimStyleType);

            metadata.Version++;

            await metadataUpdater(metadata);
        }

        /// <summary>
        /// The folder is a service user type without files; its own id in Children lets style
        /// folders nest.
        /// </summary>
        private static MType CreateStyleFolderType(
            int id,
            int order,
            bool isCyrillic)
        {
            var nameAttr = CreateNameAttribute(isCyrillic);

            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_STYLE_FOLDER_TYPE,
                Title = isCyrillic ? BIM_STYLE_FOLDER_TITLE_RU : BIM_STYLE_FOLDER_TITLE,
                Icon = IconLoader.LoadIcon(FOLDER_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false
            };

            type.Attributes.Add(nameAttr);
            type.Children.Add(type.Id);

            return type;
        }

        private static MType CreateBimType(int id, int order, bool isCyrillic)
        {
            // Each type gets its own name attribute instance from CreateNameAttribute, so editing
            // one type's attribute does not change the other type's.
            var nameAttr = CreateNameAttribute(isCyrillic);
            // default style type attribute
            var defaultStyleAttr = new MAttribute
            {
                Name = DEFAULT_STYLE_ATTR_NAME,
                Title = isCyrillic ? BIM_STYLE_DEFAULT_ATTR_TITLE_RU : BIM_STYLE_DEFAULT_ATTR_TITLE,
                Obligatory = true,
                Type = MAttrType.Integer,
                DisplayHeight = 1,
                ShowInTree = false,
                DisplaySortOrder = 2,
                IsService = false,
                JoinWithPrevious = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
            };

            // Both attributes are required. Name sorts first at order 1 and the integer
            // defaultStyle second at order 2, and only name shows in the tree.
            var type = new MType
            {
                Id = id,
                Sort = order,
                Name = BIM_STYLE_TYPE,
                Title = isCyrillic ? BIM_STYLE_TITLE_RU : BIM_STYLE_TITLE,
                Icon = IconLoader.LoadIcon(STYLE_TYPE_ICON),
                HasFiles = false,
                IsDeleted = false,
                Kind = TypeKind.User,
                IsMountable = false,
                IsService = true,
                IsProject = false,
                Attributes = { nameAttr, defaultStyleAttr }
            };

            return type;
        }

        /// <summary>
        /// Returns a new required string attribute at display order 1, shown in the tree, with its
        /// title chosen by isCyrillic.
        /// </summary>
        private static MAttribute CreateNameAttribute(bool isCyrillic)
        {
            var nameAttr = new MAttribute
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
                UniquenessType = AttributeUniquenessType.NotUnique,
            };
            return nameAttr;
        }
    }
}
