/*
 * Creates a subscriptions table holding object and person id pairs, with an index on each column.
 * It then has the Core routine rework the subscribers stored on objects, and inserts the pairs it
 * returns into the new table. The table must exist before that insert loop, which is why the
 * script runs first.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    extern alias Core;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Core.Welletec.Pilot.Core.UpdateScripts;
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20241204_Subscribers : DatabaseUpdateScript
    {
        /// <summary>
        /// The IF NOT EXISTS clauses let this run again on a database that already has the table
        /// and indexes. The composite primary key rejects a duplicate object and person pair.
        /// </summary>
        const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [subscriptions] (
    [obj_id] GUID NOT NULL REFERENCES [objects]([id]),
    [person_id] INT NOT NULL REFERENCES [people]([id]),
    CONSTRAINT [] PRIMARY KEY ([obj_id], [person_id])
);

CREATE INDEX IF NOT EXISTS [idx_subscriptions_obj_id] ON [subscriptions]([obj_id]);
CREATE INDEX IF NOT EXISTS [idx_subscriptions_person_id] ON [subscriptions]([person_id]);

PRAGMA foreing_keys = ON;
";

        public override int PragmaToVersion
        {
            get => 20241204;
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }

            using var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool());
            using var guidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool());
            using var objectUpdater = new ObjectUpdaterOld(connection);
            using var personSelector = new PersonSelector(connection.AsConnectionPool());
            using var subscriptionsUpdater = new SubscriptionsUpdater(connection);

            // Core receives a set of every person id in the people table, the two object
            // selectors, and the object update method for rewriting objects it changes.
            var result =
                await Core::Welletec.Pilot.Core.UpdateScripts.S20241204_Subscribers.RemoveInheritedSubscribersAndGetDirectOnlyAsync(
                    (await personSelector.SelectAsync()).Select(x => x.Id).AsHashSet(),
                    objectAllSelectorLimit,
                    guidsSelector,
                    objectUpdater.UpdateAsync);

            // Each entry's Key is an object id and its Value holds person ids. One row is inserted
            // per pair, so an object with three subscribers gives three UpdateAsync calls.
            foreach (var objSubscriptions in result)
            {
                foreach (var personId in objSubscriptions.Value)
                {
                    await subscriptionsUpdater.UpdateAsync(objSubscriptions.Key, personId);
                }
            }
        }
    }
}
