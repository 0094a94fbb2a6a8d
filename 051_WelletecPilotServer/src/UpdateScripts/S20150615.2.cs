/*
 * Update script to version 20150615 that adds the Extension and Extension_folder types to the
 * metadata and creates the extension root object. GetPluginTypes numbers the new types after the
 * current highest id and sort. The script appends those whose names are not yet present, raises
 * the metadata version and saves it. Only then does it build the root object, whose type id is
 * looked up in that metadata. S20150814 runs this again.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150615 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150615; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))

            {
                var meta = await metadataSelector.SelectAsync();
                
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                // Enumerable.Max throws on an empty sequence, so this expects at least one
                // existing type.
                var typeId = meta.Types.Max(t => t.Id);
                var sort = meta.Types.Max(t => t.Sort);

                // Ids and sort positions are handed out for both types even when one is skipped as
                // already present, so a skipped type leaves a gap.
                foreach (var type in GetPluginTypes(ref sort, ref typeId))
                {
                    // Если не нашли, значит еще не добавлен
                    if (!meta.Types.Any(x => x.Name == type.Name))
                    {
                        meta.Types.Add(type);
                    }
                }

                // The version is raised even when no type was added.
                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);

                var rootModel = GetRootExtensionObject(meta);
                // The root is written only if no object with its id exists, so a rerun leaves an
                // existing root as it is.
                if (await objectSelector.SelectAsync(rootModel.Id) == null)
                {
                    await objectUpdater.UpdateAsync(rootModel);
                }
            }
        }

        /// <summary>
        /// Builds the root of the extension tree with the fixed DObject.ExtensionRootId. First
        /// throws if the metadata holds no Extension_folder type, so the metadata passed in must
        /// already include it.
        /// </summary>
        public static DObject GetRootExtensionObject(DMetadata metadata)
        {
            var obj = new DObject
            {
                Id = DObject.ExtensionRootId, 
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Extension_folder").Id,
                Created = DateTime.UtcNow
            };

            // This key matches the name attribute declared on Extension_folder in GetPluginTypes.
            obj.Attributes["Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA"] = "Root";
            obj.Access.AddDistinct(new AccessRecord(0, 0, Guid.Empty, new Access(AccessLevel.None, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow)));
            return obj;
        }

        /// <summary>
        /// Creates the two types, each taking the next sort and id through the ref counters; the
        /// caller sees both counters advanced by two afterwards.
        /// </summary>
        public static IEnumerable<MType> GetPluginTypes(ref int currentSort, ref int lastTypeId)
        {
            var extension = new MType
            {
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Title = "Extension",
                Name = "Extension",
                Kind = TypeKind.Service,
                HasFiles = true,
                Icon = IconLoader.LoadIcon("extension.svg"),
                Attributes = {
                    new MAttribute {
                        Title = "Name",
                        Name = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299",
                        Type = MAttrType.String,
                        ShowInTree = true,
                        Obligatory = true
                    },
                    new MAttribute
                    {
                        Title = "Additional",
                        Name = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5",
                        ShowInTree = true,
                        Type = MAttrType.String
                    }
                }
            };

            // Initializers run in order, so when Children is filled, lastTypeId already holds this
            // folder's id. With 40 coming in, Extension gets 41, the folder gets 42, and Children
            // lists 42 and 41: the folder itself and Extension.
            var extensionFolder = new MType
            {
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Title = "Extension Folder",
                Name = "Extension_folder",
                Kind = TypeKind.Service,
                Icon = IconLoader.LoadIcon("extension_folder.svg"),
                Attributes = {
                        new MAttribute {
                            Title = "Name",
                            Name = "Extension_folder_name EE4DE4B7-FFB7-455E-8E15-C185CFDB34FA",
                            Type = MAttrType.String,
                            ShowInTree = true,
                            Obligatory = true
                        },
                    },
                Children = {
                    lastTypeId,
                    lastTypeId - 1
                }

            };

            return new[] { extension, extensionFolder };
        }
    }
}
