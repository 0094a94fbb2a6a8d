/*
 * Contract for checking, creating, reading and writing the configuration database; existence and
 * creation take a caller's connection, reads and writes take none.
 */
using System;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public interface IConfigurationDatabaseConnector : IDisposable
    {
        bool IsConfigurationBaseExist(NpgsqlConnection connection);
        void CreateConfigurationBase(NpgsqlConnection connection);
        void WriteConfig(Welletec.Pilot.Server.Core.Configuration configuration);
        Welletec.Pilot.Server.Core.Configuration ReadConfig();
        string ReadConfigString();
    }
}
