/*
 * Looks for the metadata type named Task. If it exists, the type goes to the core
 * S20170620.UpdateAsync along with the older object updater, the paged object selector, the GUID
 * selector, the value 1 and the Task kind's number. The metadata is saved afterwards. Without a
 * Task type the script returns before anything is written.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using System.Data.SQLite;
using System.Linq;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170620 : DatabaseUpdateScript
    {
        public const string TASK = "Task";

        public override int PragmaToVersion
        {
            get { return 20170620; }
        }

        /// <summary>
        /// By declaration order Task is 0, Agreement 1 and Acquaintance 2, and only Task is passed
        /// on here.
        /// </summary>
        private enum TaskKind
        {
            Task,
            Agreement,
            Acquaintance
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();

            using (var metaStorage = new MetadataSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            {
                var meta = await metaStorage.SelectAsync();
                var taskType = meta.Types.FirstOrDefault(t => t.Name == TASK);
                if (taskType == null)
                {
                    return;
                }
                await Welletec.Pilot.Core.UpdateScripts.S20170620.UpdateAsync(objectUpdater.UpdateAsync, selectorLimit, guidsSelector, taskType, 1, (int) TaskKind.Task);
                // Saved after the core update, without raising the version here.
                await metaUpdater.UpdateAsync(meta);
            }
        }
    }
}
