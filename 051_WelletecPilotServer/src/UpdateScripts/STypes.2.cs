/*
 * Database update script that seeds a fresh database. It first writes a root organization unit if
 * none exist, then metadata version 1 with the predefined types if none is stored.
 * CreatePredefinedTypes builds six base types and then adds types from the helpers of later
 * scripts. It passes its sort and id counters by ref so numbering continues unbroken across all of
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class STypes : DatabaseUpdateScript
    {           
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override int PragmaToVersion => 20140508;
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            {
                using (var updater = new OrganizationUnitUpdaterOld(connection))
                {
                    var orgUnits = await selector.SelectAsync();
                    // Seeding only an empty table keeps a rerun from adding a second root unit.
                    if (!orgUnits.Any())
                    {
                        var rootOrgUnit = new DOrganisationUnit
                        {
                            Id = 0,
                            Kind = OrgUnitKind.OrgUnit,
                            IsDeleted = false,
                            Title = "Root"
                        };
                        await updater.UpdateAsync(rootOrgUnit);
                    }
                }
            }
            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                using (var metaUpdater = new MetadataUpdater(connection))
                {
                    var metaData = await metaSelector.SelectAsync();
                    // Existing metadata is left untouched, so the predefined types are only
                    // written when none is stored.
                    if (metaData == null)
                    {
                        metaData = new DMetadata { Version = 1 };
                        metaData.Types.AddRange(CreatePredefinedTypes());
                        await metaUpdater.UpdateAsync(metaData);
                    }
                }
            }
        }

        internal static IEnumerable<MType> CreatePredefinedTypes()
        {
            // Sort values run root 0, smart folder 1, project folder 2, file 3, chat 4, chat
            // message 5, and the helpers continue from 5.
            var order = 0;
            var rootType = new MType { Title = "Root", Name = "Root_object_type", Sort = order, Id = 0, Kind = TypeKind.NormalObject };
            var smartFolderType = new MType
            {
                Title = "Smart Folder",
                Name = "Smart_folder_type",
                Sort = ++order,
                Kind = TypeKind.NormalObject,
                Id = 1
            };
            // Ids continue from the smart folder's 1: project folder 2, file 3, chat 4, chat
            // message 5; root keeps 0.
            var id = smartFolderType.Id;

            // The same attribute instance is shared by the project folder and file types.
            var titleAttr = new MAttribute
            {
                Type = MAttrType.String,
                Name = "Title",
                Title = "Title",
                Obligatory = true,
                DisplaySortOrder = 1,
                DisplayHeight = 1
            };

            var projectFolderType = new MType
            {
                Title = "Project folder", Name = "Project_folder",
                Sort = ++order, Kind = TypeKind.NormalObject, Icon = IconLoader.LoadIcon("folder.svg"), Id = ++id
            };
            projectFolderType.Attributes.Add(titleAttr);

            var fileType = new MType
            {
                Title = "File", Name = "File",
                Sort = ++order, Kind = TypeKind.NormalObject, Icon = IconLoader.LoadIcon("file.svg"), Id = ++id
            };
            fileType.Attributes.Add(titleAttr);
            var lastAccessTime = new MAttribute { Type = MAttrType.DateTime, Name = "Last_Access_Time", Title = "Last access time", DisplaySortOrder = 2, DisplayHeight = 1 };
            var lastWriteTime = new MAttribute { Type = MAttrType.DateTime, Name = "Last_Write_Time", Title = "Last write time", DisplaySortOrder = 3, DisplayHeight = 1 };
            fileType.Attributes.Add(lastAccessTime);
            fileType.Attributes.Add(lastWriteTime);

            var taskType = new MType
            {
                Title = "Chat",
                Name = TASK_CHAT,
                Sort = ++order,
                Kind = TypeKind.NormalObject, Id = ++id
            };
            var taskMessageType = new MType
            {
                Title = "Chat Message",
                Name = TASK_CHAT_MESSAGE,
                Sort = ++order,
                Kind = TypeKind.NormalObject, Id = ++id
            };
           
            // Ref parameters rule out iterator methods, so each helper runs and advances the
            // counters as soon as it is called, in source order. The helpers called inside the
            // nested argument follow the same order: task folders first, then plugins. Union drops
            // items that MType's equality treats as equal and is enumerated later by AddRange.
            return new[]
            {
                rootType, smartFolderType, projectFolderType, fileType, taskType, taskMessageType
            }.Union(S20141110.GetTaskTypes(ref order, ref id))
             .Union(S20141125.GetTaskFolderTypes(ref order, ref id).Union(S20150615.GetPluginTypes(ref order, ref id)))
             .Union(S20150909.GetReportTypes(ref order, ref id))
             .Union(S20151006.GetShortcutTypes(ref order, ref id))
             .Union(S20160916.GetTaskTemplateTypes(ref order, ref id));
        }
    }
}
