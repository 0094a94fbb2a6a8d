/*
 * Looks up the metadata type named "Task". When it exists, the step hands the core
 * S20170620.UpdateAsync the object saver, the batch and guid selectors, that type and the numbers
 * 1 and 0, then writes the metadata back without raising Version.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20170620 : DatabaseUpdateScript
    {
        public const string TASK = "Task";

        public override int PragmaToVersion
        {
            get { return 20170620; }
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
                // Without a Task type there is nothing to change, so neither objects nor metadata
                // are written.
                if (taskType == null)
                {
                    return;
                }

                await Welletec.Pilot.Core.UpdateScripts.S20170620.UpdateAsync(objectUpdater.UpdateAsync, selectorLimit, guidsSelector, taskType, 1, 0);
                // The save comes after the core call returns, so any change that call makes to
                // taskType, which belongs to meta, is stored with it.
                await metaUpdater.UpdateAsync(meta);
            }
        }

        private enum TaskKind
        {
            Task = 0,
            Agreement = 1,
            Acquaintance = 2
        }
    }
}
