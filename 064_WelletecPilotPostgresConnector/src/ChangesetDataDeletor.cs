/*
 * Deletes one changeset_data row by its Guid id, using a single parameter created in the
 * constructor and refilled on each DeleteAsync call.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetDataDeletor : DisposableCommandBase
    {
        private const string COMMAND = "DELETE FROM changeset_data WHERE id = @id";

        private readonly NpgsqlParameter _paramId;

        public ChangesetDataDeletor(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter() { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(Guid id)
        {
            _paramId.Value = id;
            // The affected-row count is discarded, so an id with no matching row completes without
            // any signal.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
