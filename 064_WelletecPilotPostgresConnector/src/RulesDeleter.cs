/*
 * Deletes one rules row by its Guid id.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class RulesDeleter: DisposableCommandBase
    {
        private const string COMMAND = "DELETE FROM rules WHERE id = @id";

        public RulesDeleter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        { }

        public async Task DeleteAsync(Guid id)
        {
            // Instead of keeping a parameter field, each call clears the collection and adds a
            // fresh Uuid-typed @id, so exactly one parameter is present.
            _command.Parameters.Clear();
            _command.Parameters.AddWithValue("@id", NpgsqlDbType.Uuid, id);
            await _command.ExecuteNonQueryAsync();
        }
    }
}
