using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    partial class S20220210
    {
        /// <summary>
        /// Gives the dates in each history item's object snapshot their kind through the shared core
        /// step and writes the item back with the old-layout updater; an item the database refuses is
        /// logged and skipped.
        /// </summary>
        private void UpdateHistoryItemsTable(SQLiteConnection connection)
        {
            using (var historyItemUpdater = new HistoryItemUpdaterOld(connection))
            {
                Core.UpdateScripts.S20220210Core.UpdateHistoryItemsAsync(
                    connection,
                    historyItemUpdater.UpdateAsync,
                    message => Logger.Error(message)).GetAwaiter().GetResult();
            }
        }
    }
}
