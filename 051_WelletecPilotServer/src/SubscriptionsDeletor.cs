/*
 * Removes one subscription, the row matching both the object id and the person id, through a
 * command bound to the connection passed in. Other people's subscriptions to the same object stay
 * in place. A pair with no matching row deletes nothing and raises no error.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class SubscriptionsDeletor : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramObjId;
        private readonly SQLiteParameter _paramPersonId;

        public SubscriptionsDeletor(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [subscriptions] WHERE obj_id = ? AND person_id = ?"
            };
            _paramObjId = new SQLiteParameter { DbType = DbType.Guid };
            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32 };
            // These are positional parameters, so the object id must be added first and the person
            // id second to match the order of the "?" marks.
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramPersonId);
        }

        public async Task DeleteAsync(Guid objectId, int personId)
        {
            _paramObjId.Value = objectId;
            _paramPersonId.Value = personId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
