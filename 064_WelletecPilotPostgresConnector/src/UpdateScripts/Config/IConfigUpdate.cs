/*
 * One versioned step of the configuration database update, run asynchronously with the caller's
 * connection and parameters.
 */
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    internal interface IConfigUpdate
    {
        int Version { get; }
        Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams);
    }
}
