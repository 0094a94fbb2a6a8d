/*
 * Loads the metadata, sets ShowInTree on the Title attribute of the Task and Task_Workflow types,
 * and saves the metadata under an incremented version.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190314 : DatabaseUpdateScript
    {
        public const string TASK = "Task";
        public const string TASK_WORKFLOW = "Task_Workflow";
        public const string TASK_TITLE = "Title";

        public override int PragmaToVersion => 20190314;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var metaSelector = new MetadataSelector(pool))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                // Type names are compared exactly, so only these two spellings match. Types that
                // lack a Title attribute are skipped without error.
                var taskTypes = metadata.Types.Where(x => x.Name == TASK || x.Name == TASK_WORKFLOW);
                foreach (var type in taskTypes)
                {
                    var attr = type.Attributes.FirstOrDefault(x => x.Name == TASK_TITLE);
                    if (attr != null)
                    {
                        attr.ShowInTree = true;
                    }
                }
                // The version is raised even when no matching attribute was found, so this save
                // always produces a new metadata version.
                metadata.Version++;
                await metaUpdater.UpdateAsync(metadata);
            }
        }
    }
}
