/*
 * Deletes every history_items row tied to one object id, which may remove many rows or none. The
 * affected-row count is discarded.
 */
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class HistoryItemDeletor : DisposableCommandBase
    {
        private const string COMMAND = "DELETE FROM history_items WHERE object_id = @objId";
        private readonly NpgsqlParameter _paramId;

        public HistoryItemDeletor(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            // The parameter name @objId must match the SQL text exactly, so renaming one means
            // renaming the other.
            _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@objId" };
            _command.Parameters.Add(_paramId);
        }

        public async Task DeleteAsync(Guid objectId)
        {
            _paramId.Value = objectId;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
