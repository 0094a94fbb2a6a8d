/*
 * Marks one external_tasks row as canceled by setting is_canceled to true for the given id. The
 * Guid parameter is bound once, and its value is replaced on each call.
 */
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    internal class ExternalTaskCanceler : DisposableCommandBase
    {
        private const string COMMAND = "UPDATE external_tasks SET is_canceled = true WHERE id = @id;";
        private readonly NpgsqlParameter _paramId;

        public ExternalTaskCanceler(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter("@id", DbType.Guid);
            _command.Parameters.Add(_paramId);
        }

        public async Task ExecuteAsync(Guid id)
        {
            _paramId.Value = id;
            // Repeated calls on the same id simply write true again, and an unknown id changes
            // nothing.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
