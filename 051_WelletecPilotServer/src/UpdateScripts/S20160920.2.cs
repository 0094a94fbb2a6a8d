/*
 * Builds the object tree under a global root. It first makes sure an organization unit exists,
 * inserting a root unit with id 0 when the table is empty. If the root object is missing, it
 * creates the root, extension root and report root objects. It then moves the task template root,
 * task root, report root, extension root and old root under a new global root object, saving each
 * moved object and the global root after every move. The task template root is built fresh from
 * the task template folder type in the metadata.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
#pragma warning disable 612

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20160920 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160920;
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selectorUnit = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using (var updaterUnitOld = new OrganizationUnitUpdaterOld(connection))
            {
                var units = await selectorUnit.SelectAsync();
                // Only an empty unit table gets the root unit; existing units are left untouched.
                if (!units.Any())
                    await updaterUnitOld.UpdateAsync(
                        new DOrganisationUnit
                        {
                            Id = 0,
                            Kind = OrgUnitKind.Organization,
                            IsDeleted = false,
                            Title = "Root"
                        }
                    );
            }

            var pool = connection.AsConnectionPool();
            using (var metaSelector = new MetadataSelector(pool))
            using (var selector = new ObjectSelectorOld(pool))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metaSelector.SelectAsync();

                // The global root exists only in memory here. It reaches the database through the
                // first MoveToGlobalRootAsync call and is saved again after each later move.
                var oldGlobalRoot = GetGlobalRootObject();
                var dObject = await selector.SelectAsync(DObject.RootId);
                // Creating the root also writes the extension and report roots, which the selects
                // below then read.
                if (dObject == null)
                    await CreateRootAsync(updater, metadata);

                // Needs the task template folder type added by S20160916; First throws if that
                // type is absent.
                var oldTaskTemplateRoot = GetTaskTemplateRootObject(metadata);
                await MoveToGlobalRootAsync(oldGlobalRoot, oldTaskTemplateRoot, updater);

                var taskRoot = await selector.SelectAsync(DObject.TaskRootId);
                await MoveToGlobalRootAsync(oldGlobalRoot, taskRoot, updater);

                var reportRoot = await selector.SelectAsync(DObject.ReportRootId);
                await MoveToGlobalRootAsync(oldGlobalRoot, reportRoot, updater);

                var extensionRoot = await selector.SelectAsync(DObject.ExtensionRootId);
                await MoveToGlobalRootAsync(oldGlobalRoot, extensionRoot, updater);

                // The root is selected again here, so the instance moved is the stored one,
                // including a root just created above.
                var oldPilotRoot = await selector.SelectAsync(DObject.RootId);
                await MoveToGlobalRootAsync(oldGlobalRoot, oldPilotRoot, updater);
            }
        }

        /// <summary>
        /// Writes the root object with type 0, then the extension and report root objects built
        /// from the metadata by helpers of S20150615 and S20150909.
        /// </summary>
        private static async Task CreateRootAsync(ObjectUpdaterOld updaterOld, DMetadata metadata)
        {
            var pilotRoot = new DObject
            {
                Id = DObject.RootId,
                CreatorId = 0,
                LastChange = 0,
                TypeId = 0,
                Created = System.DateTime.UtcNow
            };
            await updaterOld.UpdateAsync(pilotRoot);

            var exRoot = S20150615.GetRootExtensionObject(metadata);
            await updaterOld.UpdateAsync(exRoot);

            var reportRoot = S20150909.GetReportObjectRoot(metadata);
            await updaterOld.UpdateAsync(reportRoot);
        }

        /// <summary>
        /// The child is saved with its new ParentId first, then the global root is saved with its
        /// grown Children. The same globalRoot instance is passed on every call, so its children
        /// accumulate across the calls.
        /// </summary>
        private static async Task MoveToGlobalRootAsync(DObject globalRoot, DObject taskTemplateRoot, ObjectUpdaterOld updaterOld)
        {
            globalRoot.Children.Add(taskTemplateRoot);
            taskTemplateRoot.ParentId = globalRoot.Id;
            await updaterOld.UpdateAsync(taskTemplateRoot);
            await updaterOld.UpdateAsync(globalRoot);
        }

        /// <summary>
        /// New in-memory object with GlobalRootId, type 0 and a Name attribute.
        /// </summary>
        private static DObject GetGlobalRootObject()
        {
            return new DObject
            {
                Id = DObject.GlobalRootId,
                CreatorId = 0,
                TypeId = 0,
                Created = System.DateTime.UtcNow,
                Attributes =
                {
                    ["Name"] = "Global Root"
                }
            };
        }

        /// <summary>
        /// Builds a task template root typed by the S20160916 folder type, with its folder name
        /// attribute set to Root.
        /// </summary>
        private static DObject GetTaskTemplateRootObject(DMetadata metadata)
        {
            return new DObject
            {
                Id = DObject.TaskTemplateRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5").Id,
                Created = System.DateTime.UtcNow,
                Attributes =
                {
                    ["Task_template_folder_name_DC250687-50D3-40E9-8B9A-71ACD01D50F7"] = "Root"
                }
            };
        }
    }
}
