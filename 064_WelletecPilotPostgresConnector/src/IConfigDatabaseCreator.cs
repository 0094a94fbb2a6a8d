/*
 * Checks for and creates the configuration database over a caller-supplied connection.
 */
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public interface IConfigDatabaseCreator
    {
        bool IsConfigurationBaseExist(NpgsqlConnection connection);

        void CreateConfigurationBase(NpgsqlConnection connection);
    }
}
