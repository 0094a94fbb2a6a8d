/*
 * Adds two system types for document templates to the metadata and creates the root folder object
 * for them under the global root. UpdateMainAsync takes the current largest type id and sort
 * value. GetDocumentTemplateTypes gives the next values to the new folder and template types. The
 * metadata is then saved with a raised version before any object is written. The new root object
 * and the global root are each updated, so the parent link and the child list agree. Each title is
 * given to CyrillicHelper in both English and Cyrillic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170530 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170530; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();

            using (var metaSelector = new MetadataSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                DMetadata meta = await metaSelector.SelectAsync();
                // Max throws if Types is empty. The new ids continue after the largest one: if the
                // largest id is 41 and the largest sort is 12, the folder gets id 42 and sort 13,
                // and the template gets id 43 and sort 14.
                int lastTypeId = meta.Types.Max(t => t.Id);
                int currentSort = meta.Types.Max(t => t.Sort);

                var cyrHelper = new CyrillicHelper(meta);
                // The ref counters are advanced as soon as the call runs, because the method
                // builds an array rather than yielding lazily.
                meta.Types.AddRange(GetDocumentTemplateTypes(ref currentSort, ref lastTypeId, cyrHelper));

                meta.Version++;
                await metaUpdater.UpdateAsync(meta);
            
                using (var objectSelector = new ObjectSelectorOld(connectionPool))
                using (var objectUpdater = new ObjectUpdaterOld(connection))
                {
                    // Reads the global root by its fixed id.
                    DObject globalRoot = await objectSelector.SelectAsync(DObject.GlobalRootId);

                    var docTemplateRoot = GetDocumentTemplateRootObject(meta);
                    // The link is set in both directions: the child is listed on the global root,
                    // and the new object's ParentId points back at it.
                    globalRoot.Children.Add(docTemplateRoot);
                    docTemplateRoot.ParentId = globalRoot.Id;

                    // The new root object is written first, then the global root that now lists it
                    // as a child.
                    await objectUpdater.UpdateAsync(docTemplateRoot);
                    await objectUpdater.UpdateAsync(globalRoot);
                }
            }
        }

        /// <summary>
        /// Builds the template root object with the fixed DocumentTemplateRootId, creator 0, the
        /// current UTC time, and a context that holds only the global root.
        /// </summary>
        private static DObject GetDocumentTemplateRootObject(DMetadata metadata)
        {
            var obj = new DObject
            {
                Id = DObject.DocumentTemplateRootId,
                CreatorId = 0
            };

            // First throws unless the folder type added earlier in UpdateMainAsync is present in
            // the metadata passed in.
            obj.TypeId = metadata.Types.First(x => x.Name == "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2").Id;

            obj.Created = System.DateTime.UtcNow;
            obj.Context.Clear();
            obj.Context.Add(DObject.GlobalRootId);

            // Fills the folder type's obligatory name attribute.
            obj.Attributes["Document_template_folder_name_D6C7CC9A-0850-47B7-88D0-1045F8D5561D"] = "Root";

            return obj;
        }

        /// <summary>
        /// Returns the folder type and then the template type, and each one uses up one sort value
        /// and one id, in that order.
        /// </summary>
        private static IEnumerable<MType> GetDocumentTemplateTypes(ref int currentSort, ref int lastTypeId, CyrillicHelper cyrHelper)
        {
            var documentTemplateFolderType = new MType
            {
                Title = cyrHelper.GetTitle("Document template folder", "Папка шаблонов документов"),
                Name = "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.System,
                HasFiles = false,
                Icon = IconLoader.LoadIcon("document_template_folder.svg")
            };
            documentTemplateFolderType.Attributes.Add(new MAttribute
            {
                Title = cyrHelper.GetTitle("Name", "Наименование"),
                Name = "Document_template_folder_name_D6C7CC9A-0850-47B7-88D0-1045F8D5561D",
                Type = MAttrType.String,
                ShowInTree = true,
                Obligatory = true,
            });

            var documentTemplateType = new MType
            {
                Title = cyrHelper.GetTitle("Document template", "Шаблон документа"),
                Name = "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.System,
                IsMountable = true,
                Icon = IconLoader.LoadIcon("document_template.svg")
            };
            documentTemplateType.Attributes.Add(new MAttribute
            {
                Title = cyrHelper.GetTitle("Name", "Наименование"),
                Name = "Document_template_name_3626C317-57EF-4FD4-AEEB-0FF4719B432C",
                Type = MAttrType.String,
                ShowInTree = true,
                Obligatory = true,
            });
            // The type attribute is obligatory, hidden from the tree, and configured as a
            // non-editable type reference.
            documentTemplateType.Attributes.Add(new MAttribute
            {
                Title = cyrHelper.GetTitle("Type", "Тип"),
                Name = "Document_template_type_id_0D8595C0-45CF-4C98-8AB2-EE5C9276DE3E",
                Type = MAttrType.String,
                ShowInTree = false,
                Obligatory = true,
                IsService = false,
                Configuration = "<Attr Kind=\"Type\" IsEditable=\"False\"/>",
            });

            // The folder type lists both itself and the template type as children, so folders can
            // hold further folders as well as templates.
            documentTemplateFolderType.Children.Add(documentTemplateFolderType.Id);
            documentTemplateFolderType.Children.Add(documentTemplateType.Id);

            return new[] {documentTemplateFolderType, documentTemplateType};
        }
    }
}
