using Npgsql;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20241201_famediator_do_nothing : DatabaseUpdateScript
    {
        /// <summary>
        /// Does nothing but mark the database as at this version.
        /// </summary>
        public override int PragmaToVersion => 20241201;

        public override Task UpdateAsync(NpgsqlConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
