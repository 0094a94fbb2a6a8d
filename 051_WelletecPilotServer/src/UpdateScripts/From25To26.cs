/*
 * Upgrade step that adds two metadata types, Extension and Extension_folder, and creates an
 * extension root object, while the SQL text only sets user_version. PreUpdate reads the stored
 * metadata and gets the new types from GetPluginTypes. Their ids and sort positions continue past
 * the current maxima. It then raises the metadata version and saves it, and finally writes the
 * root folder object using the new folder type's id. If no metadata is stored, it returns before
 * changing anything.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    static class From25To26
    {
        public const string UPDATE = @"
PRAGMA user_version = 20150615;
";
       
        public static void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null) return;

                // New ids and sort values continue from the current maxima. For example, a max id
                // of 40 and a max sort of 12 give Extension id 41 and sort 13, and
                // Extension_folder id 42 and sort 14. Max throws if Types is empty.
                var lastTypeId = metadata.Types.Max(t => t.Id);
                var currentSort = metadata.Types.Max(t => t.Sort);
                
                metadata.Types.AddRange(GetPluginTypes(ref currentSort, ref lastTypeId));
                ++metadata.Version;

                // The metadata is saved before the object below, which refers to the new folder
                // type's id.
                metadataUpdater.Update(metadata);

                // The root sits at the fixed DObject.ExtensionRootId with creator 0. First returns
                // the first type named Extension_folder.
                var extensionRoot = new DObject
                {
                    Id = DObject.ExtensionRootId,
                    CreatorId = 0,
                    TypeId = metadata.Types.First(x => x.Name == "Extension_folder").Id,
                    Created = DateTime.UtcNow
                };

                // This key must equal the Name of the folder's name attribute in GetPluginTypes,
                // GUID suffix included.
                extensionRoot.Attributes["Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA"] = (DValue)"Root";
                // Grants entry 0 read, write and create rights, with DateTime.MaxValue as the date
                // argument.
                extensionRoot.Access.Add(0, new Access(AccessLevel.Write | AccessLevel.Read | AccessLevel.Create, DateTime.MaxValue, true, false));

                objectUpdater.Update(extensionRoot);
            }
        }

        /// <summary>
        /// Each type takes the next sort value and id by pre-increment, in the order Extension then
        /// Extension_folder. The method returns an array rather than yielding, because an iterator
        /// cannot take ref parameters and the caller needs the advanced counters.
        /// </summary>
        public static IEnumerable<MType> GetPluginTypes(ref int currentSort, ref int lastTypeId)
        {
            var extension = new MType
            {
                Title = "Extension",
                Name = "Extension",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Normal,
                HasFiles = true,
                Icon = IconLoader.LoadIcon("extension.svg")
            };
            extension.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299",
                Type = MAttrType.String,
                ShowInTree = true,
                Obligatory = true,
            });
         
            // Obligatory is not set here, unlike on the name attribute.
            extension.Attributes.Add(new MAttribute
            {
                Title = "Additional",
                Name = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5",
                ShowInTree = true,
                Type = MAttrType.String,
            });

            var extensionFolder = new MType
            {
                Title = "Extension Folder",
                Name = "Extension_folder",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Normal,
                Icon = IconLoader.LoadIcon("extension_folder.svg")
            };
            extensionFolder.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA",
                Type = MAttrType.String,
                ShowInTree = true,
                Obligatory = true,
            });
            
            // Children holds type ids, so both ids are assigned before this point. A folder may
            // contain folders and extensions, which lets the tree nest.
            extensionFolder.Children.Add(extensionFolder.Id);
            extensionFolder.Children.Add(extension.Id);

            return new []
            {
                extension,
                extensionFolder
            };
        }
    }
}
