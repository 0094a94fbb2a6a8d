/*
 * Reports the highest id in the people table and in the organisationunits table, each through its
 * own command that is created once and reused.
 */
using System;
using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class MaxSelector : IDisposable
    {
        private readonly NpgsqlCommand _commandMaxOrgUnit;
        private readonly NpgsqlCommand _commandMaxPeople;

        public MaxSelector(NpgsqlConnection connection)
        {
            _commandMaxPeople = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT MAX(id) FROM people" };
            _commandMaxOrgUnit = new NpgsqlCommand() { Connection = connection, CommandText = "SELECT MAX(id) FROM organisationunits" };
        }

        public async Task<int> GetMaxPersonIdAsync()
        {
            using (var reader = await _commandMaxPeople.ExecuteReaderAsync())
            {
                return await GetValueAsync(reader);
            }
        }

        public async Task<int> GetMaxOrganisationUnitIdAsync()
        {
            using (var reader = await _commandMaxOrgUnit.ExecuteReaderAsync())
            {
                return await GetValueAsync(reader);
            }
        }

        /// <summary>
        /// Yields 0 when there is no row, and also when the value is not a boxed int, which covers
        /// the DBNull that MAX returns for an empty table. For example, ids 1, 4 and 9 give 9, and
        /// an empty table gives 0.
        /// </summary>
        private static async Task<int> GetValueAsync(System.Data.Common.DbDataReader reader)
        {
            if (!await reader.ReadAsync())
            {
                return 0;
            }
            return reader.GetValue(0) as int? ?? 0;
        }

        /// <summary>
        /// Releases both commands; the connection itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _commandMaxOrgUnit.Dispose();
            _commandMaxPeople.Dispose();
        }
    }
}
