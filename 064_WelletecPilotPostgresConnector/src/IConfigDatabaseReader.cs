/*
 * Minimal contract returning the parsed Configuration from the configuration database.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public interface IConfigDatabaseReader
    {
        Configuration ReadConfig();
    }
}
