/*
 * Creates the subscriptions table linking objects to people, then fills it. The DDL runs and
 * completes in its own command first, so the table exists before any row is inserted. The shared
 * routine gets the set of selected person ids, a paged object selector, an id-only object selector
 * and the old object updater for writing objects back. It returns pairs of object id and person
 * ids, and each pair becomes one subscriptions row.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Npgsql;
using System.Linq;
using System.Threading.Tasks;
using Update = Welletec.Pilot.Core.UpdateScripts.S20241204_Subscribers;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    public class S20241204_Subscribers : DatabaseUpdateScript
    {
        /// <summary>
        /// The composite primary key admits each object and person pair once. Both foreign keys
        /// require the referenced object and person to exist. There is no IF NOT EXISTS, so running
        /// this against a database that already has the table raises an error.
        /// </summary>
        private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE subscriptions (
    obj_id uuid NOT NULL CONSTRAINT fk_subscriptions_obj_id REFERENCES objects(id),
    person_id integer NOT NULL CONSTRAINT fk_subscriptions_person_id REFERENCES people(id),
    CONSTRAINT subscriptions_pk PRIMARY KEY (obj_id, person_id)
);

CREATE INDEX idx_subscriptions_obj_id ON subscriptions(obj_id);
CREATE INDEX idx_subscriptions_person_id ON subscriptions(person_id);
";

        public override int PragmaToVersion => 20241204;

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            using (var command = new UpdateCommand(connection))
            {
                await command.ExecuteAsync();
            }

            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var personSelector = new PersonSelector(connection))
            using (var subscriptionsUpdater = new SubscriptionsUpdater(connection))
            {
                var subscriptionsWithReachableOnly = await Update.RemoveInheritedSubscribersAndGetDirectOnlyAsync((await personSelector.SelectAsync()).Select(x => x.Id).AsHashSet(), objectAllSelectorLimit, guidsSelector, objectUpdater.UpdateAsync);
                foreach (var objSubscriptions in subscriptionsWithReachableOnly)
                {
                    foreach (var personId in objSubscriptions.Value)
                    {
                        // Each object and person pair is written with its own call. Three objects
                        // with two people each make six calls.
                        await subscriptionsUpdater.UpdateAsync(objSubscriptions.Key, personId);
                    }
                }
            }
        }

        public class UpdateCommand : DisposableCommandBase
        {
            public UpdateCommand(NpgsqlConnection connection)
                : base(connection, CREATE_TABLE_SCRIPT)
            {
            }

            public async Task ExecuteAsync()
            {
                await _command.ExecuteNonQueryAsync();
            }
        }
    }
}
