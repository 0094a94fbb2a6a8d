using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    partial class S20220210
    {
        /// <summary>
        /// Gives the dates in each history item's object snapshot their kind through the shared core step and writes
        /// the item back with the old-schema updater; an item the database refuses is logged and skipped.
        /// </summary>
        private async Task UpdateHistoryItemsTableAsync(SQLiteConnection connection)
        {
            using (var historyItemUpdater = new HistoryItemUpdaterOld(connection))
            {
                await Welletec.Pilot.Core.UpdateScripts.S20220210Core.UpdateHistoryItemsAsync(
                    connection,
                    historyItemUpdater.UpdateAsync,
                    message => Logger.Error(message));
            }
        }
    }
}
