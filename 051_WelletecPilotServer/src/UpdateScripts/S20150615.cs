/*
 * Adds the Extension and Extension_folder service types to the metadata where types with those
 * names are absent, then creates the root extension folder object, bringing the database to
 * version 20150615. UpdateMainAsync reads the metadata, lets GetPluginTypes allot ids and sort
 * positions after the current maxima, appends the types, raises the metadata version and saves it.
 * Only then does it build the root object with GetRootExtensionObject, which finds the folder type
 * by name in that metadata. The root object is written only when no object with its id exists yet.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150615 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150615;
            }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var updater = new MetadataUpdater(connection))
            {
                using (var selector = new MetadataSelector(connectionPool))
                {
                    using (var objectSelector = new ObjectSelectorOld(connectionPool))
                    {
                        using (var objectUpdater = new ObjectUpdaterOld(connection))
                        {
                            var meta = await selector.SelectAsync();
                            if (meta == null) throw new Exception("Failed to read metadata.");
                            // Max throws on an empty type list; with types present, new ids start
                            // above the highest one, e.g. max id 40 gives the two new types ids 41
                            // and 42.
                            var lastTypeId = meta.Types.Max(t => t.Id);
                            var currentSort = meta.Types.Max(t => t.Sort);
                            // Both counters advance for each built type even if it is skipped
                            // below, so an added type may follow a gap in ids.
                            var pluginTypes = GetPluginTypes(ref currentSort, ref lastTypeId);

                            // добавление типов, если их нет
                            foreach (var type in pluginTypes)
                            {
                                // Matching is by Name only; an existing type of that name is kept
                                // as is and the newly built one is dropped.
                                if (meta.Types.Any(x => x.Name == type.Name))
                                    continue;
                                meta.Types.Add(type);
                            }

                            // Raised by one on every run, even when both types were already
                            // present.
                            meta.Version++;

                            await updater.UpdateAsync(meta);

                            // Built after the metadata is saved because its TypeId is looked up by
                            // the Extension_folder name in meta.
                            var obj = GetRootExtensionObject(meta);
                            // Skipped when the fixed root id already holds an object, so a
                            // repeated run does not overwrite it.
                            if (await objectSelector.SelectAsync(obj.Id) == null)
                                await objectUpdater.UpdateAsync(obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Создает корневой объект расширений
        /// </summary>
        public static DObject GetRootExtensionObject(DMetadata metadata)
        {
            // First throws if no type named Extension_folder exists; the id is the fixed
            // DObject.ExtensionRootId and the creator id is 0.
            var obj = new DObject
            {
                Id = DObject.ExtensionRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Extension_folder").Id,
                Created = DateTime.UtcNow
            };
            obj.Attributes["Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA"] = (DValue)"Root";
            // One access record grants the combined service create, edit and subfolder-delete
            // rights plus READ, paired with DateTime.MaxValue.
            obj.Access.AddDistinct(new AccessRecord(0, 0, Guid.Empty, new Access(
                AccessLevel.CREATE_SERVICES |
                AccessLevel.CREATE_SERVICE_SUBFOLDERS |
                AccessLevel.EDIT_SERVICES |
                AccessLevel.EDIT_SERVICE_SUBFOLDERS |
                AccessLevel.DELETE_SERVICE_SUBFOLDERS |
                AccessLevel.READ,
                DateTime.MaxValue)));
            return obj;
        }

        /// <summary>
        /// Builds both types with consecutive ids and sort positions by pre-incrementing the
        /// caller's ref counters; e.g. lastTypeId 40 and currentSort 7 give Extension id 41, sort 8
        /// and Extension_folder id 42, sort 9, and leave the counters at 42 and 9.
        /// </summary>
        public static IEnumerable<MType> GetPluginTypes(ref int currentSort, ref int lastTypeId)
        {
            var extensionType = new MType
            {
                Title = "Extension",
                Name = "Extension",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.SERVICE,
                HasFiles = true,
                Icon = IconLoader.LoadIcon("extension.svg")
            };

            extensionType.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299",
                Type = MAttrType.attrString,
                ShowInTree = true,
                Obligatory = true
            });

            extensionType.Attributes.Add(new MAttribute
            {
                Title = "Additional",
                Name = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5",
                ShowInTree = true,
                Type = MAttrType.attrString
            });


            var extFolder = new MType
            {
                Title = "Extension Folder",
                Name = "Extension_folder",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.SERVICE,
                Icon = IconLoader.LoadIcon("extension_folder.svg")
            };

            // This Name is the same key that GetRootExtensionObject fills with Root.
            extFolder.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA",
                Type = MAttrType.attrString,
                ShowInTree = true,
                Obligatory = true,
            });

            extFolder.Children.Add(extFolder.Id); // type can be child of himself
            extFolder.Children.Add(extensionType.Id); // type extension file is child of extensions folder
            return new[] { extensionType, extFolder };
        }
    }
}
