/*
 * Database update script that seeds a fresh database. It adds a root organisation unit when none
 * is stored, and when no metadata exists it writes metadata version 1 holding the predefined
 * system types. CreatePredefinedTypes builds six base types itself and then asks later update
 * scripts for their types. It passes running sort and id counters along so every type gets the
 * next free values.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class STypes : DatabaseUpdateScript
    {
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion 
        {
            get { return 20140508; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using (var updater = new OrganizationUnitUpdaterOld(connection))
            {
                var orgUnitRoot = await selector.SelectAsync();
                // Only an empty organisation tree gets the root department with Id 0; existing
                // units are left untouched.
                if (!orgUnitRoot.Any())
                {
                    await updater.UpdateAsync(new DOrganisationUnit
                    {
                        Id = 0,
                        Kind = OrgUnitKind.Department,
                        IsDeleted = false,
                        Title = "Root",
                    });
                }
            }

            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                // A null result means no metadata is stored yet; existing metadata is not merged
                // with the predefined types.
                if (metadata == null)
                {
                    metadata = new DMetadata { Version = 1 };
                    metadata.Types.AddRange(CreatePredefinedTypes());
                    await metaUpdater.UpdateAsync(metadata);
                }
            }
        }

        internal static IEnumerable<MType> CreatePredefinedTypes()
        {
            var orderNumber = 0;
            var rootObjectType = new MType { Title = "Root", Name = "Root_object_type", Sort = orderNumber, Id = 0, Kind = TypeKind.System };

            var smartFolderType = new MType { Title = "Smart Folder", Name = "Smart_folder_type", Sort = ++orderNumber, Kind = TypeKind.System, Id = 1 };
            // Ids continue from the smart folder's 1, so project folder gets 2, file 3, chat 4 and
            // chat message 5, while Sort runs 0 to 5 from the root type.
            var idTitle = smartFolderType.Id;

            // This single MAttribute instance is added to both the project folder and file types,
            // so they share the same object.
            var titleAttribute = new MAttribute { Type = MAttrType.String, Name = "Title", Title = "Title", Obligatory = true, DisplaySortOrder = 1, DisplayHeight = 1 };

            var projectFolderType = new MType
            {
                Title = "Project folder",
                Name = "Project_folder",
                Sort = ++orderNumber,
                Kind = TypeKind.System,
                Icon = IconLoader.LoadIcon("folder.svg"),
                Id = ++idTitle
            };
            projectFolderType.Attributes.Add(titleAttribute);

            var fileType = new MType
            {
                Title = "File",
                Name = "File",
                Sort = ++orderNumber,
                Kind = TypeKind.System,
                Icon = IconLoader.LoadIcon("file.svg"),
                Id = ++idTitle
            };
            fileType.Attributes.Add(titleAttribute);
            // The file type's date attributes are shown after Title: last access at position 2,
            // last write at 3.
            var lastAccessTime = new MAttribute { Type = MAttrType.DateTime, Name = "Last_Access_Time", Title = "Last access time", DisplaySortOrder = 2, DisplayHeight = 1 };
            var lastWriteTime = new MAttribute { Type = MAttrType.DateTime, Name = "Last_Write_Time", Title = "Last write time", DisplaySortOrder = 3, DisplayHeight = 1 };
            fileType.Attributes.Add(lastAccessTime);
            fileType.Attributes.Add(lastWriteTime);

            var chatType = new MType { Title = "Chat", Name = TASK_CHAT, Sort = ++orderNumber, Kind = TypeKind.System, Id = ++idTitle };
            var chatMessageType = new MType { Title = "Chat Message", Name = TASK_CHAT_MESSAGE, Sort = ++orderNumber, Kind = TypeKind.System, Id = ++idTitle };

            var types =
                new[]
                {
                    rootObjectType, smartFolderType, projectFolderType, fileType, chatType, chatMessageType
                };

            // Each helper is called immediately, left to right, while this expression is built,
            // and the ref counters carry the last sort and id from one helper to the next. Union
            // then drops any type equal to one already returned.
            return types.Union(S20141110.GetTaskTypes(ref orderNumber, ref idTitle))
                        .Union(S20141125.GetTaskFolderTypes(ref orderNumber, ref idTitle))
                        .Union(S20150615.GetPluginTypes(ref orderNumber, ref idTitle))
                        .Union(S20150909.GetReportTypes(ref orderNumber, ref idTitle))
                        .Union(S20151006.GetShortcutTypes(ref orderNumber, ref idTitle))
                        .Union(S20160916.GetTaskTemplateTypes(ref orderNumber, ref idTitle));
        }
    }
}
