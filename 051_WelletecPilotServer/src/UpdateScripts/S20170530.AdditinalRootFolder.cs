/*
 * Adds two metadata types, a document template folder and a document template, then creates a root
 * folder object with a fixed id under the global root. The metadata is extended and saved first.
 * The root object's TypeId is then looked up by name in the same in-memory metadata, which already
 * holds the new types. The new object and the updated global root are then written separately, the
 * new object first.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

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
                var meta = await metaSelector.SelectAsync();
                // New ids and sort positions continue after the current maxima; Max throws if the
                // metadata has no types.
                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                var cyrHelper = new CyrillicHelper(meta);
                // For example, with highest Id 25 and highest Sort 30, the folder type gets Id 26
                // and Sort 31, and the template type gets Id 27 and Sort 32.
                meta.Types.AddRange(GetDocumentTemplateTypes(ref currentSort, ref lastTypeId, cyrHelper));
                meta.Version++;
                await metaUpdater.UpdateAsync(meta);

                using (var objectSelector = new ObjectSelectorOld(connectionPool))
                using (var objectUpdater = new ObjectUpdaterOld(connection))
                {
                    var globalRoot = await objectSelector.SelectAsync(DObject.GlobalRootId);

                    var documentTemplateRoot = GetDocumentTemplateRootObject(meta);
                    // The link is set on both sides: the root is added to the global root's
                    // children and records the global root as its parent.
                    globalRoot.Children.Add(documentTemplateRoot);
                    documentTemplateRoot.ParentId = globalRoot.Id;

                    await objectUpdater.UpdateAsync(documentTemplateRoot);
                    await objectUpdater.UpdateAsync(globalRoot);
                }
            }
        }

        private static DObject GetDocumentTemplateRootObject(DMetadata metadata)
        {
            var documentTemplateRoot = new DObject
            {
                Id = DObject.DocumentTemplateRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2").Id,
                Created = DateTime.UtcNow
            };
            // The context is reset so that it holds only the global root id.
            documentTemplateRoot.Context.Clear();
            documentTemplateRoot.Context.Add(DObject.GlobalRootId);
            // This key must match the name attribute added to the folder type in
            // GetDocumentTemplateTypes.
            documentTemplateRoot.Attributes["Document_template_folder_name_D6C7CC9A-0850-47B7-88D0-1045F8D5561D"] = "Root";
            return documentTemplateRoot;
        }

        private static IEnumerable<MType> GetDocumentTemplateTypes(ref int currentSort, ref int lastTypeId, CyrillicHelper cyrHelper)
        {
            // CyrillicHelper, built from the existing metadata, picks one of the two titles given
            // for each type and attribute.
            var documentTemplateFolderType = new MType
            {
                Title = cyrHelper.GetTitle("Document template folder", "Папка шаблонов документов"),
                Name = "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Object,
                HasFiles = false,
                Icon = IconLoader.LoadIcon("document_template_folder.svg"),
            };
            documentTemplateFolderType.Attributes.Add(new MAttribute
                {
                    Title = cyrHelper.GetTitle("Name", "Наименование"),
                    Name = "Document_template_folder_name_D6C7CC9A-0850-47B7-88D0-1045F8D5561D",
                    Type = MAttrType.String,
                    ShowInTree = true,
                    Obligatory = true
                });

            var docTemplateType = new MType
            {
                Title = cyrHelper.GetTitle("Document template", "Шаблон документа"),
                Name = "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Object,
                IsMountable = true,
                Icon = IconLoader.LoadIcon("document_template.svg"),
            };
            docTemplateType.Attributes.Add(new MAttribute
                {
                    Title = cyrHelper.GetTitle("Name", "Наименование"),
                    Name = "Document_template_name_3626C317-57EF-4FD4-AEEB-0FF4719B432C",
                    Type = MAttrType.String,
                    ShowInTree = true,
                    Obligatory = true
                });
            // This Configuration sets Kind to Type and IsEditable to False for the template's type
            // attribute.
            docTemplateType.Attributes.Add(new MAttribute
                {
                    Title = cyrHelper.GetTitle("Type", "Тип"),
                    Name = "Document_template_type_id_0D8595C0-45CF-4C98-8AB2-EE5C9276DE3E",
                    Type = MAttrType.String,
                    ShowInTree = false,
                    Obligatory = true,
                    IsService = false,
                    Configuration = "<Attr Kind=\"Type\" IsEditable=\"False\"/>"
                });

            // The ids were assigned in the initializers above. The folder type lists itself and
            // the template type as children, so folders can nest and hold templates; the template
            // type gets no children.
            documentTemplateFolderType.Children.Add(documentTemplateFolderType.Id);
            documentTemplateFolderType.Children.Add(docTemplateType.Id);
            return new[] { documentTemplateFolderType, docTemplateType };
        }
    }
}
