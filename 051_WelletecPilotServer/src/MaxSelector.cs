/*
 * Reports the largest id in the people table and in the organisationunits table. Each lookup has
 * its own prepared command, run through the connection pool. Both share one reader helper that
 * turns an empty result into 0, and the long it returns is narrowed to int.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class MaxSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _commandMaxOrgUnit;
        private readonly SQLiteCommand _commandMaxPeople;

        public MaxSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // MAX over an empty table returns one row that holds NULL, not zero rows, so the
            // helper's DBNull fallback is the path that yields 0.
            _commandMaxPeople = new SQLiteCommand { CommandText = "SELECT MAX(id) FROM [people]" };
            _commandMaxOrgUnit = new SQLiteCommand { CommandText = "SELECT MAX(id) FROM [organisationunits]" };
        }

        public async Task<int> GetMaxPersonIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_commandMaxPeople, async () =>
            {
                using (var reader = await _commandMaxPeople.ExecuteReaderAsync())
                {
                    // GetValueAsync yields a long, which is narrowed to int here for callers that
                    // work with int ids.
                    return (int) await GetValueAsync(reader);
                }
            });
        }

        public async Task<int> GetMaxOrganisationUnitIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_commandMaxOrgUnit, async () =>
            {
                using (var reader = await _commandMaxOrgUnit.ExecuteReaderAsync())
                {
                    return (int) await GetValueAsync(reader);
                }
            });
        }

        /// <summary>
        /// Example: on an empty table the row holds DBNull, "as long?" gives null and the method
        /// returns 0. With stored ids 3 and 7 it returns 7.
        /// </summary>
        private static async Task<long> GetValueAsync(DbDataReader reader)
        {
            if (!await reader.ReadAsync()) return 0;
            return reader.GetValue(0) as long? ?? 0;
        }

        public void Dispose()
        {
            _commandMaxOrgUnit.Dispose();
            _commandMaxPeople.Dispose();
        }
    }
}
