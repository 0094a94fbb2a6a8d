using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Returns the highest sequence number among messages stored by the server at or before the
    /// given time, or 0 when there is none.
    /// </summary>
    public class MaxSequenceUpToServerDateSelector : IDisposable
    {
        private const string COMMAND = "select coalesce(max(sequence), 0) from messages where date_time_server_utc <= @upTo";

        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramUpTo;

        public MaxSequenceUpToServerDateSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramUpTo = new NpgsqlParameter { ParameterName = "@upTo", DbType = DbType.DateTime };
            _command.Parameters.Add(_paramUpTo);
        }

        public async Task<long> ExecuteAsync(DateTime upToUtc)
        {
            _paramUpTo.Value = upToUtc;
            return Convert.ToInt64(await _command.ExecuteScalarAsync());
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
