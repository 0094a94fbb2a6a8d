/*
 * Creates database objects by running a SQL script embedded in this assembly, selected by one of
 * the two resource-name constants. The script text goes through string.Format with the owner as
 * argument {0}. The result is then executed as a single command.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class DatabaseSchemaCreator : IDisposable
    {
        public const string SCHEMA_FULL_NAME = "Welletec.Pilot.PostgresConnector.Schemes.schema.sql";
        public const string CONFIGURATION_SCHEMA_FULL_NAME = "Welletec.Pilot.PostgresConnector.Schemes.configurationSchema.sql";
        private readonly NpgsqlCommand _command;

        public DatabaseSchemaCreator(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection };
        }

        public async Task CreateSchemaAsync(string owner, string schemaFullName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // If the resource name is not in the assembly, GetManifestResourceStream returns null,
            // and the StreamReader constructor then throws ArgumentNullException.
            await using var stream = assembly.GetManifestResourceStream(schemaFullName);
            using var reader = new StreamReader(stream!);
            var text = await reader.ReadToEndAsync();
            // Because of string.Format, any literal braces in the script must be written doubled
            // as {{ and }}, otherwise Format throws FormatException.
            _command.CommandText = string.Format(text, owner);
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
