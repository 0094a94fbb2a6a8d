/*
 * Introduces per-object subscriptions. It creates the subscriptions table and its indexes, then
 * has the shared core routine remove inherited subscribers from stored objects and return the
 * direct ones, and finally stores one subscription for each object and person pair.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core.UpdateScripts;
    using Welletec.Pilot.Server.Core.UpdateScripts;
    
    internal class S20241204_Subscribers : DatabaseUpdateScript
    {
        /// <summary>
        /// IF NOT EXISTS lets the script run against a database that already has the table or
        /// indexes without failing, and the composite key ties each row to one object and one
        /// person.
        /// </summary>
        private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [subscriptions] (
    [obj_id] GUID NOT NULL REFERENCES [objects]([id]),
    [person_id] INT NOT NULL REFERENCES [people]([id]),
    CONSTRAINT [] PRIMARY KEY ([obj_id], [person_id])
);

CREATE INDEX IF NOT EXISTS [idx_subscriptions_obj_id] ON [subscriptions]([obj_id]);
CREATE INDEX IF NOT EXISTS [idx_subscriptions_person_id] ON [subscriptions]([person_id]);

PRAGMA foreing_keys = ON;
";

        public override int PragmaToVersion => 20241204;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // The table must exist before the insert loop below, so this command runs first.
            using (var command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }

            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var personSelector = new PersonSelector(connection.AsConnectionPool()))
            using (var subscriptionsUpdater = new SubscriptionsUpdater(connection))
            {
                // Only the ids are kept, gathered into a set that the core routine receives along
                // with the object readers.
                var peopleIds = (await personSelector.SelectAsync()).Select(x => x.Id).AsHashSet();

                var directSubscribers = await Welletec.Pilot.Core.UpdateScripts.S20241204_Subscribers
                    .RemoveInheritedSubscribersAndGetDirectOnlyAsync(
                        peopleIds, 
                        objectAllSelectorLimit, 
                        guidsSelector, 
                        objectUpdater.UpdateAsync);

                foreach (var objSubscriptions in directSubscribers)
                {
                    foreach (var subscriber in objSubscriptions.Value)
                    {
                        // Each pair gets its own call, so an object with three direct subscribers
                        // produces three updater calls.
                        await subscriptionsUpdater.UpdateAsync(objSubscriptions.Key, subscriber);
                    }
                }
            }
        }
    }
}
