/*
 * Declares the full contract for the configuration database. It covers reading and writing
 * settings blobs by SettingsKind, managing stored license files, running raw commands, applying
 * updates and exposing the connection string. It extends the reader and is disposable.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public interface IConfigDatabaseConnector: IConfigDatabaseReader, IDisposable
    {
        string ReadConfigString(SettingsKind kind);

        List<(string FileName, string Content)> ReadLicenseConfig();

        void DeleteLicenseConfig(Guid id);

        void DeleteLicense();

        void WriteLicenseConfig(byte[] bytes, Guid licenseId, string fileName);

        void ExecuteCommand(string commandText);

        void WriteConfig(byte[] configuration, SettingsKind kind);

        void Update(UpdateConfigDbParameters updateParams);

        PgConnectionString GetConfigDatabasePgConnectionString();
    }
}
