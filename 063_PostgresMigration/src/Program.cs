/*
 * Converts a SQLite-based configuration into PostgreSQL databases. Main checks the arguments and
 * builds the PostgreSQL configuration from the SQLite file. It optionally writes a configuration
 * database, then opens one connection to the server's default database. For each configured
 * database, MigrateDb runs to completion before the next one starts: it creates the database,
 * creates its schema, points the search path at the loaded schema, and copies the matching SQLite
 * file's data in. A failure inside MigrateDb prints its message and moves on to the next database.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;
using Npgsql;
using Npgsql.Internal.Postgres;
using PgMigration.Core;

namespace PostgresMigration;

using Welletec.Pilot.Common.DataProtection;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

internal class Program
{
    /// <summary>
    /// Starts at -1 so the first OnProgress call prints even at 0%.
    /// </summary>
    private int _progress = -1;
    private const string animation = @"|/-\";

    static void Main(string[] args)
    {
        if (!ValidateArguments(args))
        {
            Console.WriteLine("Incorrect  parameters. See documentation for more details");
            return;
        }

        var configSqlitePath = args[0];
        var pgConnectionString = args[1];
        var localhostServerUrl = args[2];
        var configConnectionString = args[3];

        var administrators = new List<ServerAdministratorPg>();

        // An administrator is added only with exactly six arguments; five or seven or more add
        // none.
        if (args.Length == 6)
        {
            administrators.Add(GetAdministrator(args[4], args[5]));
        }

        var builder = new NpgsqlConnectionStringBuilder(pgConnectionString);
        // A missing username ends the run without any message, unlike the checks in
        // ValidateArguments.
        if (string.IsNullOrEmpty(builder.Username) || string.IsNullOrEmpty(builder.Database))
            return;

        var pgConfig = ConfigurationConverter.GetConfiguration(configSqlitePath, builder.Database, localhostServerUrl, administrators, pgConnectionString);
        var migrationSettings = ConfigurationMigrationSerializer.Deserialize(configSqlitePath);
        
        if (!string.IsNullOrEmpty(configConnectionString))
            ConfigurationDatabaseWriter.CreateConfigDb(pgConnectionString, configConnectionString, pgConfig);

        using var npgsqlConnection = new NpgsqlConnection(pgConnectionString);

        npgsqlConnection.Open();

        // One builder is reused and only Database changes per iteration, so every per-database
        // connection string keeps the original credentials and options.
        var newConnectionStringBuilder = new NpgsqlConnectionStringBuilder(pgConnectionString);
        foreach (var db in pgConfig.Databases)
        {
            newConnectionStringBuilder.Database = db.Name;
            // GetSqlLitePath runs here, outside MigrateDb's try block, so a database id with no
            // entry in the migration settings throws from First and stops the whole run.
            MigrateDb(npgsqlConnection, db, GetSqlLitePath(migrationSettings, db.Id), newConnectionStringBuilder.ToString(),
                    newConnectionStringBuilder.Username)
                .GetAwaiter().GetResult();
        }
    }

    private static bool ValidateArguments(string[] args)
    {
        if (args.Length < 4)
            return false;

        var configSqlitePath = args[0];
        if (!File.Exists(configSqlitePath))
            return false;

        var pgConnectionString = args[1];
        var builder = new NpgsqlConnectionStringBuilder(pgConnectionString);
        if (string.IsNullOrEmpty(builder.Database))
            return false;

        return true;
    }

    private static string GetSqlLitePath(ConfigurationMigration settings, Guid id) =>
        settings.Databases.First(x => x.Id == id).Filename;

    /// <summary>
    /// Casting -1 gives a value with every bit of the underlying integer set.
    /// </summary>
    private static ServerAdministratorPg GetAdministrator(string login, string password) =>
        new()
        {
            Id = Guid.NewGuid(),
            DisplayName = "Server Administrator",
            Login = login,
            PasswordHash = PasswordEx.CreateHash(password),
            Access = (AdminAccess)(-1)
        };

    private static async Task MigrateDb(NpgsqlConnection defaultConnection,
        DatabaseParameters db, string sqlFilePath,
        string dbConnectionString, string username)
    {
        // Opening the file for exclusive read/write fails if another process holds it or the file
        // is missing; either way this database is skipped before anything is created.
        if (IsFileInUse(sqlFilePath))
            return;
        try
        {
            using (var createDbCommand = new DatabaseCreator(defaultConnection))
            {
                await createDbCommand.CreateAsync(db.Name, username);
            }
            Console.WriteLine($"Database {db.Name} created.");

            // The schema name is only known after schema creation, so it is carried out of the
            // first connection's scope into the data source built below.
            string searchPath;
            //create database shema for new connection
            await using (var pgConnection = new NpgsqlConnection(dbConnectionString))
            {
                await pgConnection.OpenAsync();
                using (var schemaCommand = new DatabaseSchemaCreator(pgConnection))
                {
                    await schemaCommand.CreateSchemaAsync(username, "Welletec.Pilot.PostgresConnector.Schemes.schema.sql");
                }
                Console.WriteLine($@"Schema created.");

                var loadSchema = new LoadSchema(pgConnection);
                var schema = loadSchema.Load();
                // Double quotes make PostgreSQL treat the name as an identifier with its case
                // kept.
                searchPath = $@"""{schema}""";
            }
            
            // Setting the search path on the data source makes unqualified table names in the
            // migration resolve to the loaded schema.
            var dataSource = new NpgsqlDataSourceBuilder(dbConnectionString) { ConnectionStringBuilder = { SearchPath = searchPath } }.Build();
            
            await using (var pgConnection = dataSource.CreateConnection())
            {
                await pgConnection.OpenAsync();
                Console.WriteLine(@"Migration of " + db.Name + @" started.");
                await PgMigration.Core.PgMigration.Migrate(sqlFilePath, pgConnection, () => new ProgressBar());
            }
        }
        catch (Exception e)
        {
            // Only the message is printed and the completion line is skipped; Main still goes on
            // to the next database.
            Console.Error.WriteLine(e.Message);
            return;
        }

        Console.WriteLine(@"Migration of " + db.Name + @" completed.");
    }

    private static bool IsFileInUse(string sqliteDbFileName)
    {
        var dbFileInfo = new FileInfo(sqliteDbFileName);

        try
        {
            using (dbFileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return true;
        }

        return false;
    }

    public static string GetJournalDatabaseFilename(string mainDatabaseFilename)
    {
        // Every occurrence is replaced, e.g. "main.dbp" becomes "main.journal.dbp".
        return mainDatabaseFilename.Replace(".dbp", ".journal.dbp");
    }

    public void OnProgress(int processed, string message, int count)
    {
        // Integer percent, e.g. processed 37 of count 200 gives 3700 / 200 = 18; a count of zero
        // throws DivideByZeroException.
        int current = processed * 100 / count;

        if (_progress != current)
        {
            if (current == 100)
                Console.Write(@"Done");

            // The carriage return sends the cursor back to the line start, so each new percentage
            // overwrites the previous one.
            Console.Write("\r{1}{0}%", current, message);

            _progress = current;
        }
    }

    private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
    {
        Console.WriteLine(e.ExceptionObject.ToString());
        // Waits for Enter so the exception text stays visible before the process exits with code
        // 1.
        Console.ReadLine();
        Environment.Exit(1);
    }
}
