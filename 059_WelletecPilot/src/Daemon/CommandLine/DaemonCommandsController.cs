/*
 * Implements the daemon's command-line mode. RegisterCommands fills a list of named commands, and
 * InvokeCommand finds the entry that matches the first argument and calls its handler with the
 * whole argument array, so each handler reads its parameters from index 1. Some handlers work
 * locally, reading or rewriting the XML settings file or the configuration held in a Postgres
 * database. Others pack their arguments into a PipeCommand named after the switch and pass it to
 * the shared CommandSender for the running server. RegisterCommands must run before InvokeCommand,
 * because the command list starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Config.UpdateScripts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.ServerAdmin;
using log4net;
using Configuration = Welletec.Pilot.Server.Core.Configuration;
using ConfigurationUpdater = Welletec.Pilot.Server.Config.UpdateScripts.ConfigurationUpdater;
using DatabaseParameters = Welletec.Pilot.Server.Core.DatabaseParameters;
using FileArchiveParameters = Welletec.Pilot.Server.Core.FileArchiveParameters;
using ServerAdministrator = Welletec.Pilot.Server.Core.ServerAdministrator;

namespace Welletec.Pilot.Daemon.CommandLine
{
    class DaemonCommandsController : IDisposable
    {
        /// <summary>
        /// Used only in the help header and usage line.
        /// </summary>
        private readonly string _appName;
        /// <summary>
        /// Shared by every handler that forwards to the running server, and also handed to
        /// ServerPipeCommands.Register so the commands it adds can use it too.
        /// </summary>
        private readonly CommandSender _commandSender;

        /// <summary>
        /// Filled by RegisterCommands in registration order. Lookup and help output both follow
        /// this order.
        /// </summary>
        private readonly List<CommandParams> _commands = new List<CommandParams>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DaemonCommandsController));

        public DaemonCommandsController(string appName, CommandSender commandSender)
        {
            _appName = appName;
            _commandSender = commandSender;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Each entry pairs one or more switch aliases with a handler. Params strings are used only
        /// for the help text; each handler counts its own arguments.
        /// </summary>
        internal void RegisterCommands()
        {
            _commands.Add(new CommandParams
            {
                Names = { "-h", "-?", "--help" },
                Description = "Show help.",
                Function = PrintHelpCommand
            });

            _commands.Add(new CommandParams
            {
                Names = { "-s", "--status" },
                Description = "Show Pilot-Server status",
                Function = PrintStatusCommand
            });

            _commands.Add(new CommandParams
            {
                Names = { "-b", "--backup" },
                Description = "Create database snapshot to specified location",
                Function = CreateBackup,
                Params = { "[DATABASE_NAME]", "[BUCKUP_DESTINATION]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-c", "--compress" },
                Description = "Run defragmentation for specified database",
                Function = CompressDatabase,
                Params = { "[DATABASE_NAME]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-rc", "--readconfiguration" },
                Description = "Read configuration from postgres configuration db and save in file",
                Function = ReadConfiguration,
                Params = { "[CONFIG_PG_CONNECTION_STRING]", "[PATH_TO_CONFIGURATION_FILE]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-wc", "--writeconfiguration" },
                Description = "Write configuration to postgres configuration db",
                Function = WriteConfiguration,
                Params = { "[CONFIG_PG_CONNECTION_STRING]", "[PATH_TO_CONFIGURATION_FILE]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-a", "--admin" },
                Description = "Create server administrator. Configuration is [PATH_TO_SETTINGS_XML_FILE] or [CONFIG_PG_CONNECTION_STRING]",
                Function = AddServerAdministrator,
                Params = { "[CONFIGURATION]", "[LOGIN]", "[PASSWORD]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-ac", "--add" },
                Description = "Add database description record to the server configuration file (requires server (re)start)",
                Function = AddDatabaseDescription2Config,
                Params = { "[PATH_TO_SERVER_SETTINGS_FILE]", "[DATABASE_NAME]", "[PATH_TO_DATABASE_FILE]", "{[PATH_TO_FILE_ARCHIVE]}+" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-at", "--attach" },
                Description = "Attach a database to the running server",
                Function = AttachDatabase,
                Params = { "[DATABASE_NAME]", "[PATH_TO_DATABASE_FILE]", "{[PATH_TO_FILE_ARCHIVE]}+" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-atpg", "--attachpg" },
                Description = "Attach a postgres database to the running server",
                Function = AttachPgDatabase,
                Params = { "[DATABASE_NAME]", "[CONNECTION_STRING]", "[INDEX_PATH]", "{[PATH_TO_FILE_ARCHIVE]}+" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-de", "--detach" },
                Description = "Detach a database from the running server (optional resetDatabaseId flag, default: false)",
                Function = DetachDatabase,
                Params = { "[DATABASE_NAME], [TRUE|FALSE]" }
            });

            // Adds further commands to the same list at this point, so in the help output they
            // appear between detach and the RabbitMQ commands.
            ServerPipeCommands.Register(_commands, _commandSender);

            _commands.Add(new CommandParams
            {
                Names = { "-rmq", "--rabbitmq" },
                Description = "Set connection for RabbitMQ.",
                Function = SetRabbitmqConnection,
                Params = { "[HOSTNAME]", "[PORT]", "[USERNAME]", "[PASSWORD]" }
            });

            _commands.Add(new CommandParams
            {
                Names = { "-drmq", "--deleterabbitmq" },
                Description = "Remove connection for RabbitMQ.",
                Function = DeleteRabbitmqConnection
            });
        }

        /// <summary>
        /// Returns false when there are no arguments or the first one is not a known switch, and
        /// does not run a handler in that case. Otherwise it returns true once the handler has run,
        /// whether or not the handler accepted its arguments.
        /// </summary>
        internal bool InvokeCommand(string[] args)
        {
            if (args.GetLength(0) <= 0 || GetCommand(args[0]) is null)
            {
                return false;
            }

            var command = GetCommand(args[0]);

            // Strips brackets in place, so the caller's array is changed. Index 0, the switch
            // itself, is left as it is and is still passed to the handler, which sends it on as
            // the PipeCommand name.
            if (args.Length > 1)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    args[i] = RemoveExtraCharacter(args[i]);
                }
            }
            command.Function.Invoke(args);
            return true;
        }

        /// <summary>
        ///     Remove first and last character if the first one is '[' or '{'.
        /// </summary>
        private static string RemoveExtraCharacter(string arg)
        {
            // Lets users type parameters the way help shows them. For example "[mydb]" becomes
            // "mydb" and "{D:\fa}" becomes "D:\fa". The last character is dropped whatever it is,
            // so "[mydb" becomes "myd".
            if (string.IsNullOrEmpty(arg))
            {
                return arg;
            }

            if (arg[0] == '[' || arg[0] == '{')
            {
                return (arg.Substring(1, arg.Length - 2));
            }

            return arg;
        }

        /// <summary>
        /// Returns the first registered command whose aliases include the exact argument, or null
        /// if none match.
        /// </summary>
        private CommandParams GetCommand(string commandName)
        {
            return _commands.FirstOrDefault(c => c.Names.Contains(commandName));
        }

        private void PrintHelpCommand(string[] args)
        {
            Console.WriteLine(_appName + " command-line client.");
            Console.WriteLine();
            Console.WriteLine("Usage: " + _appName + " <command> [args]");
            Console.WriteLine("Available commands:");
            // Builds one line per command from its aliases, params and description, for example
            // "-c,--compress [DATABASE_NAME] - Run defragmentation for specified database". The
            // space before params is added only when the command has any.
            foreach (var command in _commands)
            {
                var line = new StringBuilder();
                var names = string.Join(",", command.Names);

                line.Append(names);

                var param = string.Join(" ", command.Params);

                if (!string.IsNullOrEmpty(param))
                    line.Append(" ");
                line.Append(param);

                line.Append(" - ");
                line.Append(command.Description);
                Console.WriteLine(line.ToString());
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Checks whether the server is up by connecting to the admin pipe and sending a --version
        /// command. The reply is not read, and any exception from connecting or sending is reported
        /// as "not running". The client is stopped in every case.
        /// </summary>
        private static void PrintStatusCommand(string[] args)
        {
            PipeClient client = new("pilot_server_admin");
            try
            {
                client.Start(1000);
                client.SendMessage(new PipeCommand { CommandName = "--version" });

                Console.WriteLine("Pilot-Server is running");
            }
            catch (Exception)
            {
                Console.WriteLine("Pilot-Server is not running");
            }
            finally
            {
                client.Stop();
            }

            Console.WriteLine();
        }

        private void AddServerAdministratorLocal(string settingsFile, string login, string password)
        {
            // Runs the configuration update on the resolved settings file before loading it, so
            // ServerConfiguration reads the file in its updated form.
            ConfigurationUpdater.Update(ConfigFileNameResolver.Resolve(Logger, settingsFile));
            var cfg = new ServerConfiguration(ConfigFileNameResolver.Resolve(Logger, settingsFile));
            var admin = new ServerAdministrator
            {
                Id = Guid.NewGuid(),
                DisplayName = "Server Administrator",
                Login = login,
                PasswordHash = PasswordEx.CreateHash(password),
                Access = AdminAccess.Full
            };

            // Removing any administrator with the same login first means that rerunning the
            // command replaces that account, with a new Id and password hash, instead of adding a
            // duplicate.
            cfg.DatabasesConfiguration.Configuration.Administrators.RemoveAll(x => x.Login == login);
            cfg.DatabasesConfiguration.Configuration.Administrators.Add(admin);
            cfg.Save();
        }

        /// <summary>
        /// Expects args[1] as the Postgres connection string and args[2] as the output file path.
        /// The stored configuration text is written as is, and an existing file is overwritten.
        /// </summary>
        private void ReadConfiguration(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Postgres connection string parameter is missing.");
                return;
            }

            if (args.Length < 3)
            {
                Console.WriteLine("Configuration file parameter is missing.");
                return;
            }

            // A bare file name such as "cfg.xml" has an empty directory part, so it fails this
            // check; a directory must be given.
            if (!Directory.Exists(Path.GetDirectoryName(args[2])))
            {
                Console.WriteLine(Path.GetDirectoryName(args[2]) + " directory does not exist.");
                return;
            }

            // A missing extension is taken to mean the path names a folder, not a file. For
            // example "C:\out" is rejected and "C:\out\cfg.xml" is accepted.
            if (string.IsNullOrEmpty(Path.GetExtension(args[2])))
            {
                Console.WriteLine("File name is missing in " + args[2]);
                return;
            }

            var loader = new ConfigDatabaseConnector(ConnectionSettings.GetPgConnectionString(args[1]));
            var config = loader.ReadConfigString(SettingsKind.Config);
            File.WriteAllText(args[2], config);
        }

        private void WriteConfiguration(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Postgres connection string parameter is missing.");
                return;
            }

            if (args.Length < 3)
            {
                Console.WriteLine("Configuration file parameter is missing.");
                return;
            }

            if (!File.Exists(args[2]))
            {
                Console.WriteLine("Configuration file does not exist.");
                return;
            }

            var loader = new ConfigDatabaseConnector(ConnectionSettings.GetPgConnectionString(args[1]));

            // The file is deserialized into Configuration and then serialized again, so the bytes
            // stored are the serializer's output rather than the file's own text. XML that does
            // not map to Configuration makes Deserialize throw, and nothing is written.
            var mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
            using (var myFileStream = new StreamReader(args[2]))
            {
                var myObject = (Configuration)mySerializer.Deserialize(myFileStream);

                using (MemoryStream stream = new MemoryStream())
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                    serializer.Serialize(stream, myObject);
                    stream.Position = 0;
                    var cfgBytes = stream.ToArray();

                    loader.WriteConfig(cfgBytes, SettingsKind.Config);
                }
            }
        }

        /// <summary>
        /// Needs the switch plus configuration, login and password. The configuration argument
        /// selects whether the administrator goes into the XML settings file or into the Postgres
        /// configuration database.
        /// </summary>
        private void AddServerAdministrator(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Unknown number of parameters");
                return;
            }

            var isFile = IsFileName(args[1]);
            if (isFile)
            {
                AddServerAdministratorLocal(args[1], args[2], args[3]);
            }
            else
            {
                AddServerAdministratorPg(args[1], args[2], args[3]);
            }
        }

        /// <summary>
        /// A value counts as a file name only if it passes ValidatePathSafe and has an extension.
        /// Anything else is treated as a Postgres connection string.
        /// </summary>
        private bool IsFileName(string pathOrConnectionString)
        {
            if (!StartupCommandController.ValidatePathSafe(pathOrConnectionString))
            {
                return false;
            }

            return !string.IsNullOrEmpty(Path.GetExtension(pathOrConnectionString));
        }

        /// <summary>
        /// Reads the whole configuration, replaces or adds the administrator in AdministratorsPg,
        /// and writes the whole configuration back. As in the file variant, an existing entry with
        /// the same login is removed first.
        /// </summary>
        private void AddServerAdministratorPg(string configConnectionString, string login, string password)
        {
            var loader = new ConfigDatabaseConnector(ConnectionSettings.GetPgConnectionString(configConnectionString));
            var configuration = loader.ReadConfig();

            var admin = new ServerAdministratorPg
            {
                Id = Guid.NewGuid(),
                DisplayName = "Server Administrator",
                Login = login,
                PasswordHash = PasswordEx.CreateHash(password),
                Access = AdminAccess.Full
            };

            configuration.AdministratorsPg.RemoveAll(x => x.Login == login);
            configuration.AdministratorsPg.Add(admin);
            using (MemoryStream stream = new MemoryStream())
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                serializer.Serialize(stream, configuration);
                stream.Position = 0;
                var cfgBytes = stream.ToArray();
                loader.WriteConfig(cfgBytes, SettingsKind.Config);
            }

            Console.WriteLine("Wrote new admin to configuration db.");
        }

        /// <summary>
        /// Edits the settings file offline. Required arguments are settings file, database name,
        /// database file, and at least one file archive folder or marker file. Missing arguments
        /// are logged and the method returns, while an invalid settings path throws instead.
        /// </summary>
        private void AddDatabaseDescription2Config(string[] args)
        {
            if (args.Length < 2)
            {
                Logger.Error("Configuration file is not specified");
                return;
            }
            if (args.Length < 3)
            {
                Logger.Error("Database name is not specified");
                return;
            }
            if (args.Length < 4)
            {
                Logger.Error("Database path is not specified");
                return;
            }
            if (args.Length < 5)
            {
                Logger.Error("Path to file archive folder or marker file is missed");
                return;
            }

            var configFile = args[1];
            if (!StartupCommandController.ValidatePath(configFile))
            {
                throw new ArgumentException("Invalid parameter Settings file path");
            }

            // Runs before any argument of the file archive loop is checked. An abort later in this
            // method leaves the settings file as this update left it.
            ConfigurationUpdater.Update(configFile);

            var config = new ServerConfiguration(configFile);

            if (!File.Exists(configFile))
            {
                Logger.Error($"Failed to load settings file {configFile}");
            }

            // Each run gets a new Id, and the SQLite connection data is built from the database
            // file path and name.
            var databaseData = new DatabaseParameters
            {
                Id = Guid.NewGuid(),
                Name = args[2],
                Filename = args[3],
                DatabaseConnectionData = new SqliteConnectionData(args[3], args[2])
            };

            // Each archive argument, from index 4 on, gives a folder and an Id. A marker file
            // gives its directory and the Id in its name, and a plain folder gets a new Id. The
            // first bad argument returns before Save, so none of the archives or the database
            // entry is stored.
            for (int i = 4; i < args.Length; i++)
            {
                string folder = args[i];

                Guid id;
                if (FaMarkerInfo.IsFaMarkerFile(args[i]))
                {
                    folder = Path.GetDirectoryName(args[i]);

                    id = FaMarkerInfo.ExtractFaId(args[i]);

                    if (id == Guid.Empty)
                    {
                        Logger.Error($"File archive marker file {args[i]} has an improper file name format");
                        return;
                    }
                }
                else if (Directory.Exists(args[i]))
                {
                    DirectoryInfo info = new DirectoryInfo(args[i]);
                    // A folder that already holds .pilotfa markers is refused, so that its
                    // existing archive Id is not replaced by a new one; the marker file itself
                    // must be passed.
                    if (info.GetFiles("*.pilotfa").ToList().Count > 0)
                    {
                        Logger.Error($"[AttachDatabase] Folder {args[i]} containes FA marker file(s) which must be specified as the parameter");
                        return;
                    }

                    id = Guid.NewGuid();
                }
                else
                {
                    Logger.Error($"[AttachDatabase] Parameter {args[i]} is neither a FA marker file, nor a FA folder");
                    return;
                }

                databaseData.FileArchiveFolders.Add(new FileArchiveParameters { Folder = folder, Id = id });
                Console.WriteLine($"[AttachDatabase]  Successfully added {folder} as a FA folder");
                Logger.Info($"[AttachDatabase]  Successfully added {folder} as a FA folder");
            }

            // The database entry is appended without checking for an existing entry with the same
            // name.
            config.DatabasesConfiguration.Configuration.Databases.Add(databaseData);
            config.Save();
        }

        /// <summary>
        /// Needs database name, Postgres connection string and index path. Archive paths are
        /// optional here, unlike AttachDatabase. Extra arguments are numbered from 1, so args[4] is
        /// sent as filearchivepath1.
        /// </summary>
        private void AttachPgDatabase(string[] args)
        {
            if (args.Length < 4)
            {
                Logger.Error("Missed pg database attach params");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"] = args[1];
            command.Args["pgDatabaseConnectionString"] = args[2];
            command.Args["indexPath"] = args[3];
            for (int i = 4; i < args.Length; i++)
            {
                command.Args["filearchivepath" + (i - 3)] = args[i];
            }

            // The command goes to the server through the shared sender with 1000 as its second
            // argument. No result is printed here beyond a blank line.
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Needs database name, database path and at least one archive path, which are sent without
        /// local checks. args[3] becomes filearchivepath1, args[4] becomes filearchivepath2, and so
        /// on.
        /// </summary>
        private void AttachDatabase(string[] args)
        {
            if (args.Length < 2)
            {
                Logger.Error("Database name is not specified");
                return;
            }
            if (args.Length < 3)
            {
                Logger.Error("Database path is not specified");
                return;
            }
            if (args.Length < 4)
            {
                Logger.Error("Path to file archive folder or marker file is missed");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"] = args[1];
            command.Args["databasePath"] = args[2];
            for (int i = 3; i < args.Length; i++)
            {
                command.Args["filearchivepath" + (i - 2)] = args[i];
            }
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// The reset flag is sent as the raw text typed, and as an empty string when it is left
        /// out. Any meaning given to its value is not set here.
        /// </summary>
        private void DetachDatabase(string[] args)
        {
            if (args.Length < 2)
            {
                Logger.Error("Database name is not specified");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"] = args[1];
            command.Args["resetDatabaseId"] = args.Length > 2 ? args[2] : string.Empty;
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Unlike most forwarding handlers, missing arguments are reported on the console here
        /// rather than to the log.
        /// </summary>
        private void CreateBackup(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Database name is not specified");
                return;
            }
            if (args.Length < 3)
            {
                Console.WriteLine("Destination folder is not specified");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"] = args[1];
            command.Args["destination"] = args[2];
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Only the database name is sent; extra arguments are ignored.
        /// </summary>
        private void CompressDatabase(string[] args)
        {
            if (args.Length < 2)
            {
                Logger.Error("Database name is not specified");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"] = args[1];
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Needs hostname, port, user name and password, so at least five entries including the
        /// switch. The port is sent as text without being parsed.
        /// </summary>
        private void SetRabbitmqConnection(string[] args)
        {
            if (args.Length < 5)
            {
                Logger.Error("Unknown number of parameters");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["hostname"] = args[1];
            command.Args["port"] = args[2];
            command.Args["username"] = args[3];
            command.Args["password"] = args[4];
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Takes no parameters and sends only the command name, so any extra arguments are ignored.
        /// </summary>
        private void DeleteRabbitmqConnection(string[] args)
        {
            var command = new PipeCommand { CommandName = args[0] };
            _commandSender.SendToServer(command, 1000);
            Console.WriteLine();
        }
    }
}
