/*
 * Counts every row in the messages table of the connection's schema. The command is built once and
 * can be run repeatedly; disposing it leaves the connection open.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagesAllCountSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;

        public MessagesAllCountSelector(NpgsqlConnection connection)
        {
            var schema = DisposableCommandBase.GetSchemaName(connection, true);

            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select count(*) from " + schema + ".messages"
            };
        }

        public async Task<long> ExecuteAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                // count(*) always yields exactly one bigint row, so reading once and taking column
                // 0 as Int64 matches the result.
                await reader.ReadAsync();
                return reader.GetInt64(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
