/*
 * Records that a person is subscribed to an object by writing the pair with REPLACE INTO, through
 * a command bound to the connection passed in. SubscriptionsDeletor removes the same pair, and
 * SubscriptionsSelector lists the person ids for each object.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class SubscriptionsUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramObjId;
        private readonly SQLiteParameter _paramPersonId;

        public SubscriptionsUpdater(SQLiteConnection connection)
        {
            // When a uniqueness constraint covers the pair, REPLACE swaps the old row for an
            // identical one, so subscribing twice does not fail.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [subscriptions] (obj_id, person_id) VALUES (?, ?)"
            };
            _paramObjId = new SQLiteParameter { DbType = DbType.Guid };
            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32 };
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task UpdateAsync(Guid objId, int personId)
        {
            _paramObjId.Value = objId;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
