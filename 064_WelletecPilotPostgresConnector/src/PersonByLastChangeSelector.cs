/*
 * Fetches the people whose last_change is greater than a given number and deserializes each data
 * blob into a DPerson. SelectAsync sets the single parameter, reads the first column of every
 * matching row and hands it to Deserialize.
 */
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonByLastChangeSelector : DisposableCommandBase
    {
        /// <summary>
        /// The comparison is strictly greater-than, so passing the highest change already known
        /// returns only later rows. Example: 100 returns rows at 101 and above.
        /// </summary>
        private const string COMMAND = "SELECT data FROM people WHERE last_change > @last_known_change";

        private readonly NpgsqlParameter _paramLastKnownChange;

        public PersonByLastChangeSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramLastKnownChange = new NpgsqlParameter { DbType = DbType.Int64, ParameterName = "@last_known_change" };
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync(long lastKnownChange)
        {
            _paramLastKnownChange.Value = lastKnownChange;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DPerson>();
                while (await reader.ReadAsync())
                {
                    // The cast throws on a NULL data column and ends the read.
                    result.Add(Deserialize((byte[]) reader.GetValue(0)));
                }

                return result;
            }
        }

        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }
    }
}
