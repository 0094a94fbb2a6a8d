/*
 * Adds a system metadata type for web extensions and registers it under the existing extension
 * folder type. Metadata is read once, and the new type gets the next free id and sort value. The
 * type is linked as a child of the folder type and appended to the type list. The metadata version
 * is then raised, and the whole object is written back.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230515_WebExtensions : DatabaseUpdateScript
    {
        readonly string WEB_EXTENSION_NAME = "Web Extension";

        readonly string WEB_EXTENSION_NAME_RU = "Веб-расширение";

        readonly string WEB_EXTENSION_TYPE_ICON = "web_extension.svg";

        public override int PragmaToVersion => 20230515;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            IConnectionPool connectionPool = connection.AsConnectionPool();
            using (MetadataUpdater metadataUpdater = new MetadataUpdater(connection))
            using (MetadataSelector metadataSelector = new MetadataSelector(connectionPool))
            {
                DMetadata metadata = await metadataSelector.SelectAsync();
                // A null result stops the update with an exception before anything is written.
                if (metadata == null) throw new Exception("Failed to read metadata.");

                CyrillicHelper cyrillicHelper = new(metadata);
                // Id and sort are each set one past the current maximum inside
                // CreateWebExtensionType; e.g. max Id 57 and max Sort 40 give Id 58 and Sort 41.
                // Max throws if Types is empty.
                int enginieerenvType = metadata.Types.Max(t => t.Id);
                int enginieerenvSort = metadata.Types.Max(t => t.Sort);
                MType webExtensionType = CreateWebExtensionType(enginieerenvSort, enginieerenvType, cyrillicHelper.IsCyrillic);

                // First throws if no type is named Extension_folder. The child id is added before
                // the type itself is appended.
                metadata.Types.First(t => t.Name == "Extension_folder").Children.Add(webExtensionType.Id);
                metadata.Types.Add(webExtensionType);

                // The version is bumped so the written metadata counts as newer than the copy that
                // was read.
                metadata.Version++;
                await metadataUpdater.UpdateAsync(metadata);
            }
        }

        MType CreateWebExtensionType(int currentSort, int lastTypeId, bool isCyrillivEnv)
        {
            return new MType
            {
                Title = isCyrillivEnv ? WEB_EXTENSION_NAME_RU : WEB_EXTENSION_NAME,
                Name = "WebExtension",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.System,
                Icon = IconLoader.LoadIcon(WEB_EXTENSION_TYPE_ICON),
                Attributes =
                 {
                     new MAttribute
                     {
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
        }
    }
}
