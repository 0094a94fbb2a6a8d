/*
 * Places the main roots under a new global root object. It first adds a root department with id 0
 * when no organisation units exist. If the object with RootId is missing, it creates that object
 * together with the extensions and reports roots. A fresh task template root and the stored task,
 * report, extension and main roots are then each given the global root as parent and saved, and
 * the global root is saved after every move.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using DataModifier;
    using System;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20160920 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160920;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using (var updater = new OrganizationUnitUpdaterOld(connection))
            {
                var orgUnitRoot = await selector.SelectAsync();
                if (!orgUnitRoot.Any())
                {
                    await updater.UpdateAsync(new DOrganisationUnit { Id = 0, Kind = OrgUnitKind.Department, IsDeleted = false, Title = "Root" });
                }
            }

            var connectionPool = connection.AsConnectionPool();
            using (var metaSelector = new MetadataSelector(connectionPool))
            using (var selector = new ObjectSelectorOld(connectionPool))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metaSelector.SelectAsync();

                // The global root is built in memory here rather than loaded, so its Children
                // start empty and grow with each move below.
                var globalRoot = GetGlobalRootObject();

                var rootObject = await selector.SelectAsync(DObject.RootId);
                if (rootObject == null)
                    await CreateRootAsync(updater, metadata);

                // The task template root is also built fresh rather than read from storage.
                var taskTemplateRoot = GetTaskTemplateRootObject(metadata);
                await MoveToGlobalRootAsync(globalRoot, taskTemplateRoot, updater);

                var tasksRoot = await selector.SelectAsync(DObject.TaskRootId);
                await MoveToGlobalRootAsync(globalRoot, tasksRoot, updater);

                var reportsRoot = await selector.SelectAsync(DObject.ReportRootId);
                await MoveToGlobalRootAsync(globalRoot, reportsRoot, updater);

                var extRoot = await selector.SelectAsync(DObject.ExtensionRootId);
                await MoveToGlobalRootAsync(globalRoot, extRoot, updater);

                // The main root is selected again because the earlier lookup may have returned
                // null before CreateRootAsync stored it.
                var root = await selector.SelectAsync(DObject.RootId);
                await MoveToGlobalRootAsync(globalRoot, root, updater);
            }
        }

        private static async Task CreateRootAsync(ObjectUpdaterOld updaterOld, DMetadata metadata)
        {
            var rootObject = new DObject
            {
                Id = DObject.RootId,
                CreatorId = 0,
                LastChange = 0,
                TypeId = 0,
                Created = DateTime.UtcNow,
            };
            await updaterOld.UpdateAsync(rootObject);

            // The extensions and reports roots come from the builders of S20150615 and S20150909,
            // and they are saved after the main root.
            var extensionsRoot = S20150615.GetRootExtensionObject(metadata);
            await updaterOld.UpdateAsync(extensionsRoot);

            var reportsRoot = S20150909.GetReportObjectRoot(metadata);
            await updaterOld.UpdateAsync(reportsRoot);
        }

        /// <summary>
        /// The object passed as taskTemplateRoot can be any of the roots. The child is saved before
        /// the global root, whose saved Children grow by one with each call.
        /// </summary>
        private static async Task MoveToGlobalRootAsync(DObject globalRoot, DObject taskTemplateRoot, ObjectUpdaterOld updaterOld)
        {
            globalRoot.Children.Add(taskTemplateRoot);
            taskTemplateRoot.ParentId = globalRoot.Id;
            await updaterOld.UpdateAsync(taskTemplateRoot);
            await updaterOld.UpdateAsync(globalRoot);
        }

        private static DObject GetGlobalRootObject()
        {
            var obj = new DObject
            {
                Id = DObject.GlobalRootId,
                CreatorId = 0,
                TypeId = 0,
                Created = DateTime.UtcNow,
            };
            obj.Attributes["Name"] = "Global Root";

            return obj;
        }

        private static DObject GetTaskTemplateRootObject(DMetadata metadata)
        {
            var obj = new DObject
            {
                Id = DObject.TaskTemplateRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5").Id,
                Created = DateTime.UtcNow
            };
            obj.Attributes["Task_template_folder_name_DC250687-50D3-40E9-8B9A-71ACD01D50F7"] = "Root";

            return obj;
        }
    }
}
