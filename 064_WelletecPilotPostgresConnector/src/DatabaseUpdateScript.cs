using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public abstract class DatabaseUpdateScript : IDatabaseUpdateScript
    {
        public abstract int PragmaToVersion { get; }

        public abstract Task UpdateAsync(NpgsqlConnection connection);

        public async Task UpdatePragmaAsync(NpgsqlConnection connection)
        {
            using (var versionUpdater = new DatabaseVersionUpdater(connection))
            {
                await versionUpdater.UpdateAsync(PragmaToVersion);
            }
        }
    }
}
