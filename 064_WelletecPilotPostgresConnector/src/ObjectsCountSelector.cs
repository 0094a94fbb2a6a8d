/*
 * Counts the rows in the objects table.
 */
using Npgsql;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ObjectsCountSelector : DisposableCommandBase
    {
        private const string COMMAND = "SELECT COUNT(1) FROM objects";
        public ObjectsCountSelector(NpgsqlConnection connection) : base(connection, COMMAND)
        {

        }

        /// <summary>
        /// COUNT yields exactly one row, holding 0 for an empty table, and PostgreSQL returns it as
        /// bigint, hence GetInt64.
        /// </summary>
        public async Task<long> SelectAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                await reader.ReadAsync();
                return reader.GetInt64(0);
            }
        }
    }
}
