/*
 * Update step that only carries a version number and completes at once without touching the
 * database. It lets a version be passed through with no changes.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    internal class EmptyUpdateScript: IConfigUpdate
    {
        private readonly int _version;

        public EmptyUpdateScript(int version)
        {
            _version = version;
        }

        public int Version => _version;

        public Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            return Task.CompletedTask;
        }
    }
}
