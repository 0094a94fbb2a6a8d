/*
 * Update script that adds a system type named "WebExtension" to the stored metadata. It reads the
 * metadata and builds the new type with the next free id and sort value. It then registers the
 * type as a child of the type named Extension_folder, appends it to the type list, increments the
 * metadata version and writes the whole metadata back. The title is the Cyrillic one when any
 * existing type title contains Cyrillic letters, and the Latin one otherwise.
 */
using Welletec.Pilot.Server;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Npgsql;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20230515_WebExtensions : DatabaseUpdateScript
    {
        private readonly string WEB_EXTENSION_NAME = "Web Extension";
        private readonly string WEB_EXTENSION_NAME_RU = "Веб-расширение";
        private readonly string WEB_EXTENSION_TYPE_ICON = "web_extension.svg";

        public override int PragmaToVersion => 20230515;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using ( var metadataUpdater = new MetadataUpdater(connection) )
            {
                using (var metadataSelector = new MetadataSelector(connection))
                {
                    DMetadata metadata = await metadataSelector.SelectAsync();
                    // Missing metadata stops the update with an exception before anything is
                    // written.
                    if ( metadata == null ) 
                    {
                        throw new Exception("Failed to read metadata.");
                    }
                    CyrillicHelper loc = new CyrillicHelper(metadata);
                    // Max is taken over all types and throws if the list is empty. For example,
                    // ids up to 41 and sort values up to 120 give the new type id 42 and sort 121.
                    int lastTypeId = metadata.Types.Max(t => t.Id);
                    int lastTypeSort = metadata.Types.Max(t => t.Sort);
                    MType newWebExtensionType = CreateWebExtensionType(lastTypeSort, lastTypeId, loc.IsCyrillic);
                    // First throws when no type is named Extension_folder, so the update fails
                    // before any write.
                    MType folderType = metadata.Types.First(t => t.Name == "Extension_folder");
                    // The folder lists its child types by id, which is why the new type's id must
                    // already be assigned here.
                    folderType.Children.Add(newWebExtensionType.Id);
                    metadata.Types.Add(newWebExtensionType);

                    // Incremented once, just before the single write that stores all of these
                    // changes.
                    metadata.Version++;

                    await metadataUpdater.UpdateAsync(metadata);
                }
            }
        }

        /// <summary>
        /// The pre-increments make the new id and sort one above the maxima passed in. The caller's
        /// values are unchanged because ints are passed by value.
        /// </summary>
        private MType CreateWebExtensionType(int currentSort, int lastTypeId, bool isCyrillivEnv)
        {
            return new MType()
            {
                Title = isCyrillivEnv ? WEB_EXTENSION_NAME_RU : WEB_EXTENSION_NAME,
                Name = "WebExtension",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.System,
                Icon = IconLoader.LoadIcon(WEB_EXTENSION_TYPE_ICON),
                Attributes =
                {
                    new MAttribute()
                    {
                        // Both attributes are shown in the tree, but only this one is obligatory.
                        // The Name values are used exactly as written.
                        Title = "Name",
                        Name = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299",
                        Type = MAttrType.String,
                        ShowInTree = true,
                        Obligatory = true
                    },
                    new MAttribute()
                    {
                        Title = "Additional",
                        Name = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5",
                        ShowInTree = true,
                        Type = MAttrType.String,
                    }
                }
            };
        }
    }
}
