/*
 * Returns the highest id in [people] and in [organisationunits], each through its own command run
 * via the connection pool. Both queries share GetValueAsync, which turns a missing or NULL maximum
 * into 0, and the public methods narrow that long to int.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class MaxSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _commandMaxOrgUnit;
        private readonly SQLiteCommand _commandMaxPeople;

        public MaxSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _commandMaxPeople = new SQLiteCommand() { CommandText = "SELECT MAX(id) FROM [people]" };
            _commandMaxOrgUnit = new SQLiteCommand { CommandText = "SELECT MAX(id) FROM [organisationunits]" };
        }

        public async Task<int> GetMaxPersonIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_commandMaxPeople, async () =>
            {
                using (var reader = await _commandMaxPeople.ExecuteReaderAsync())
                {
                    // The explicit cast narrows the long to int: a maximum of 42 is returned as
                    // 42, and an empty table's 0 stays 0.
                    return (int)await GetValueAsync(reader);
                }
            });
        }

        public async Task<int> GetMaxOrganisationUnitIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_commandMaxOrgUnit, async () =>
            {
                using (var reader = await _commandMaxOrgUnit.ExecuteReaderAsync())
                {
                    return (int)await GetValueAsync(reader);
                }
            });
        }

        private static async Task<long> GetValueAsync(DbDataReader reader)
        {
            // MAX over an empty table still returns one row holding NULL, so this branch only
            // covers a reader that yields no row at all.
            if (!await reader.ReadAsync())
                return 0;

            // A NULL maximum reads as DBNull, which the as-cast turns into null and then 0; an
            // empty [people] table therefore gives 0.
            return (reader.GetValue(0) as long?) ?? 0;
        }

        public void Dispose()
        {
            // Both commands are owned by this instance and are disposed together.
            _commandMaxOrgUnit.Dispose();
            _commandMaxPeople.Dispose();
        }
    }
}
