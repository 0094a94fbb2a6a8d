/*
 * Reads the highest message sequence number over the whole messages table, using one reusable
 * command with no parameters.
 */
using System;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Returns the highest message sequence number, or 0 when no message has one.
    /// </summary>
    public class LastMessageSequenceSelector : IDisposable
    {
        /// <summary>
        /// coalesce turns the null that max gives on an empty table, or on all-null sequences, into
        /// 0.
        /// </summary>
        private const string COMMAND = "select coalesce(max(sequence), 0) from messages";

        private readonly NpgsqlCommand _command;

        public LastMessageSequenceSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
        }

        public async Task<long> ExecuteAsync()
        {
            // Convert.ToInt64 turns the database scalar into a long.
            return Convert.ToInt64(await _command.ExecuteScalarAsync());
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
