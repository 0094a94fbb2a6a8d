/*
 * Turns the process arguments into one admin action. RegisterCommands fills a table of
 * CommandParams and must run first; before it runs, InvokeCommand finds no entry and returns
 * false. InvokeCommand picks the entry whose Names contain the first argument, strips enclosing
 * brackets or braces from the later arguments, and passes the whole array to the handler, so each
 * handler finds the command name at args[0]. Pipe handlers print a message and return when
 * arguments are short; otherwise they copy the values into a PipeCommand under PipeConstants keys
 * and hand it to CommandSender, while start, stop and status use PilotServiceController instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Server.Pipes;

namespace Welletec.Pilot.ServerAdmin
{
    internal class CommandsController : IDisposable
    {
        /// <summary>
        /// Client-side messages for argument checks done before anything is sent; the last two
        /// reuse the shared PipeResponces texts.
        /// </summary>
        private const string cDatabaseMissedMessage = "Database name is not specified";
        private const string cDatabasePathMissedMessage = "Path to the database file is not specified";
        private const string cDestFolderMissedMessage = "Destination folder is not specified";
        private const string cFileArchiveFolderOrMarkerMissedMessage = PipeResponces.FA_MARKER_OR_FOLDER_MISSED;
        private const string cAttachPgDatabaseParmsMissedMessage = PipeResponces.ATTACH_PG_DATABASE_PARAMS_MISSED;

        private readonly string _appName;
        private readonly CommandSender _commandSender;
        private readonly List<CommandParams> _commands = new List<CommandParams>();
        /// <summary>
        /// Targets the Windows service named "PilotServer"; this name, not _appName, is what
        /// appears in status output.
        /// </summary>
        private readonly PilotServiceController _serviceController = new PilotServiceController("PilotServer");

        public CommandsController(string appName, CommandSender commandSender)
        {
            _appName = appName;
            _commandSender = commandSender;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Help lists the entries in the order they are added, and if two entries ever share a
        /// name, GetCommand returns the earlier one.
        /// </summary>
        internal void RegisterCommands()
        {
            _commands.Add(new CommandParams { Names = { "-h", "-?", "--help" }, Description = "Show help.", Function = PrintHelpCommand });
            _commands.Add(new CommandParams { Names = { PipeCommandNames.START_SERVICE_COMMAND_SHORT, PipeCommandNames.START_SERVICE_COMMAND }, Description = "Start Pilot-Server service", Function = StartServiceCommand });
            _commands.Add(new CommandParams { Names = { PipeCommandNames.STOP_SERVICE_COMMAND_SHORT, PipeCommandNames.STOP_SERVICE_COMMAND }, Description = "Stop Pilot-Server service", Function = StopServiceCommand });
            _commands.Add(new CommandParams { Names = { PipeCommandNames.SERVICE_STATUS_COMMAND_SHORT, PipeCommandNames.SERVICE_STATUS_COMMAND }, Description = "Show Pilot-Server service status", Function = PrintStatusCommand });
            // Each tuple pairs a PipeConstants key with the message for when that value is absent;
            // ServerPipeCommands.SendCommand receives these together with the raw args.
            _commands.Add(new CommandParams { Names = { PipeCommandNames.BACKUP_COMMAND_SHORT, PipeCommandNames.BACKUP_COMMAND }, Description = "Create database snapshot to specified location", Function =
                (args) => { GenericCommandExecutor(args, new Tuple<string, string>(PipeConstants.DB_NAME_PARAM, cDatabaseMissedMessage), new Tuple<string, string>(PipeConstants.DEST_FOLDER_PARAM, cDestFolderMissedMessage)); }, Params = { "{database name}", "{destination}" } });

            _commands.Add(new CommandParams { Names = { PipeCommandNames.COMPRESS_COMMAND_SHORT, PipeCommandNames.COMPRESS_COMMAND }, Description = "Run defragmentation for specified database", Function =
                (args) => { GenericCommandExecutor(args, new Tuple<string, string>(PipeConstants.DB_NAME_PARAM, cDatabaseMissedMessage)); } , Params = { "{database name}" } });

            _commands.Add(new CommandParams {Names = { PipeCommandNames.READ_CONFIGURATION_COMMAND_SHORT, PipeCommandNames.READ_CONFIGURATION_COMMAND }, Description = "Read configuration from postgres configuration db and save in file", Function = ReadConfiguration , Params = { "{path to configuration file}" }});
            _commands.Add(new CommandParams { Names = { PipeCommandNames.WRITE_CONFIGURATION_COMMAND_SHORT, PipeCommandNames.WRITE_CONFIGURATION_COMMAND }, Description = "Write configuration to postgres configuration db (requires server restart)", Function = WriteConfiguration , Params = { "{path to configuration file}" }});

            _commands.Add(new CommandParams { Names = { PipeCommandNames.ADMIN_COMMAND_SHORT, PipeCommandNames.ADMIN_COMMAND }, Description = "Create server administrator", Function = AddServerAdministrator , Params = { "{login}", "{password}" } });

            // The trailing "+" in the help text marks a repeatable value; AttachDatabase requires
            // at least one archive path.
            _commands.Add(new CommandParams { Names = { PipeCommandNames.ATTACH_DATABASE_COMMAND_SHORT, PipeCommandNames.ATTACH_DATABASE_COMMAND }, Description = "Attach a specified database to a running server", Function = AttachDatabase,
                Params = { "{database name}", "{database file path}", "{file archive folder or marker file}+" } });

            _commands.Add(new CommandParams { Names = { PipeCommandNames.ATTACH_PG_DATABASE_COMMAND_SHORT, PipeCommandNames.ATTACH_PG_DATABASE_COMMAND }, Description = "Attach a specified database to a running server", Function = AttachPgDatabase,
                Params = { "{database name}", "{database connection string}", "{index path}", "{file archive folder or marker file}+" } });

            // Params holds one string, so help prints the name and the flag together as a single
            // placeholder.
            _commands.Add(new CommandParams { Names = { PipeCommandNames.DETACH_DATABASE_COMMAND_SHORT, PipeCommandNames.DETACH_DATABASE_COMMAND }, Description = "Stop and detach a specified database from a running server (optional " + PipeConstants.RESET_DATABASE_ID + " flag, default: false)", Function = DetachDatabase,
                Params = { "{database name}, [true|false]" } });

            // The list and sender are handed over at this point, so anything Register adds appears
            // in help between detach and the RabbitMQ commands.
            ServerPipeCommands.Register(_commands, _commandSender);

            // All four values share one missing-parameter message.
            _commands.Add(new CommandParams { Names = { PipeCommandNames.SET_RABBITMQ_CONNECTION_COMMAND_SHORT, PipeCommandNames.SET_RABBITMQ_CONNECTION_COMMAND }, Description = "Set connection for RabbitMQ.", Function = (args) => {
                GenericCommandExecutor(args, new Tuple<string, string>(PipeConstants.HOST_NAME_PARAM, PipeResponces.SET_RABBITMQ_CONNECTION_PARAMS_MISSED),
                    new Tuple<string, string>(PipeConstants.PORT_PARAM, PipeResponces.SET_RABBITMQ_CONNECTION_PARAMS_MISSED),
                    new Tuple<string, string>(PipeConstants.USERNAME_PARAM, PipeResponces.SET_RABBITMQ_CONNECTION_PARAMS_MISSED),
                    new Tuple<string, string>(PipeConstants.PASSWORD_PARAM, PipeResponces.SET_RABBITMQ_CONNECTION_PARAMS_MISSED)); }, Params = { "{hostname}", "{port}", "{username}", "{password}" }});

            // No descriptors are passed and no Params are set, so help lists this command without
            // placeholders.
            _commands.Add(new CommandParams { Names = { PipeCommandNames.DELETE_RABBITMQ_CONNECTION_COMMAND_SHORT, PipeCommandNames.DELETE_RABBITMQ_CONNECTION_COMMAND }, Description = "Remove connection for RabbitMQ.", Function = (args) => {
                GenericCommandExecutor(args);
            } });

        }

        /// <summary>
        /// Expects a name, a connection string and an index path after the command; archive paths
        /// are optional here, since the loop below may run zero times. With "-atpg db cs D:\idx
        /// D:\fa1 D:\fa2", i = 4 gives filearchivepath1 and i = 5 gives filearchivepath2.
        /// </summary>
        private void AttachPgDatabase(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine(cAttachPgDatabaseParmsMissedMessage);
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };

            command.Args[PipeConstants.DB_NAME_PARAM] = args[1];
            command.Args[PipeConstants.PG_DB_CONNECTION_STRING_PARAM] = args[2];
            command.Args[PipeConstants.DB_INDEX_PATH] = args[3];
            for (var i = 4; i < args.Length; i++)
                command.Args[PipeConstants.FA_PATH_PREFIX + (i-3).ToString()] = args[i];

            _commandSender.SendToServer(command);
            Console.WriteLine();
        }

        /// <summary>
        /// The reset flag is forwarded as text exactly as typed, whether "true", "false" or
        /// anything else; when it is absent, the key is still set, to an empty string.
        /// </summary>
        private void DetachDatabase(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(cDatabaseMissedMessage);
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };

            command.Args[PipeConstants.DB_NAME_PARAM] = args[1];
            command.Args[PipeConstants.RESET_DATABASE_ID] = args.Length > 2 ? args[2] : string.Empty;

            _commandSender.SendToServer(command);
            Console.WriteLine();
        }


        /// <summary>
        /// Returns false for an empty array or an unknown first argument, which makes Program print
        /// the help hint; once a handler runs, it returns true whatever the handler printed.
        /// </summary>
        internal bool InvokeCommand(string[] args)
        {
            if (!(args.GetLength(0) > 0 && GetCommand(args[0]) != null))
            {
                return false;
            }

            var command = GetCommand(args[0]);
            if (command == null)
            {
                return false;
            }

            // Cleans the values in place from index 1 on; args[0] stays as typed because handlers
            // forward it as the command name.
            if (args.Length > 1)
            {
                for (var i = 1; i < args.Length; i++)
                {
                    args[i] = RemoveExtraCharacter(args[i]);
                }
            }

            command.Function(args);
            return true;
        }

        /// <summary>
        /// Lets users copy the help placeholders literally: when the first character is '[' or '{',
        /// the first and last characters are dropped without checking what the last one is.
        /// "{mydb}" becomes "mydb", "[true]" becomes "true", "mydb" is returned unchanged, and null
        /// and empty pass through.
        /// </summary>
        private static string RemoveExtraCharacter(string arg)
        {
            if (string.IsNullOrEmpty(arg))
                return arg;
            if (arg[0] == '[' || arg[0] == '{') 
                return arg.Substring(1, arg.Length - 2);

            return arg;
        }

        /// <summary>
        /// Exact, case-sensitive lookup through List&lt;string&gt;.Contains; "--Help" matches
        /// nothing and yields null.
        /// </summary>
        private CommandParams GetCommand(string commandName)
        {
            return _commands.FirstOrDefault(c => c.Names.Contains(commandName));
        }

        /// <summary>
        /// Shared by the lambda-registered commands; checking and sending are done by
        /// ServerPipeCommands.SendCommand with this controller's sender.
        /// </summary>
        private void GenericCommandExecutor(string[] args, params Tuple<string, string>[] cmdDescriptors)
        {
            ServerPipeCommands.SendCommand(_commandSender, args, cmdDescriptors);
        }

        /// <summary>
        /// Ignores its arguments. Each entry prints as one tab-indented line, such as
        /// "\t-h,-?,--help - Show help."; the space before the params is added only when there are
        /// any.
        /// </summary>
        private void PrintHelpCommand(string[] args)
        {
            Console.WriteLine(_appName + " command-line client.");
            Console.WriteLine();
            Console.WriteLine($"Usage: {_appName} <command> [args]");
            Console.WriteLine("Available commands:");
            foreach (var commandParam in _commands)
            {
                var sb = new StringBuilder();
                var names = string.Join(",", commandParam.Names);
                sb.Append("\t" + names);
                var param = string.Join(" ", commandParam.Params);
                if (!string.IsNullOrEmpty(param))
                    sb.Append(" ");
                sb.Append(param);
                sb.Append(" - ");
                sb.Append(commandParam.Description);
                Console.WriteLine(sb.ToString());
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Checks only the local path before sending: its folder must exist and its last segment
        /// must have an extension. A bare name such as "conf.json" fails the first check, because
        /// Path.GetDirectoryName returns an empty string and Directory.Exists is false for it.
        /// </summary>
        private void ReadConfiguration(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Configuration file parameter is missing.");
                return;
            }
            if (!Directory.Exists(Path.GetDirectoryName(args[1])))
            {
                Console.WriteLine($"{Path.GetDirectoryName(args[1])} directory does not exist.");
                return;
            }
            var extension = Path.GetExtension(args[1]);
            if (string.IsNullOrEmpty(extension))
            {
                Console.WriteLine($"File name is missing in {args[1]}");
                return;
            }
            
            var command = new PipeCommand { CommandName = args[0]};
            command.Args[PipeConstants.CONFIGURATION_FILE_PARAM] = args[1];
            _commandSender.SendToServer(command);
            Console.WriteLine();

        }

        /// <summary>
        /// Unlike ReadConfiguration, this requires the file itself to exist locally before the path
        /// is sent.
        /// </summary>
        private void WriteConfiguration(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Configuration file parameter is missing.");
                return;
            }

            if (!File.Exists(args[1]))
            {
                Console.WriteLine("Configuration file does not exist.");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args[PipeConstants.CONFIGURATION_FILE_PARAM] = args[1];
            _commandSender.SendToServer(command);
            Console.WriteLine();
        }

        /// <summary>
        /// Requires exactly a login and a password; any other count, including extra values, prints
        /// the parameter-count message.
        /// </summary>
        private void AddServerAdministrator(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine(PipeResponces.UNKNOWN_NUMBER_OF_PARAMETERS_ERROR);
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args[PipeConstants.ADMIN_LOGIN_PARAM] = args[1];
            command.Args[PipeConstants.ADMIN_PASSWORD_PARAM] = args[2];

            _commandSender.SendToServer(command);
            Console.WriteLine();
        }

        private void PrintStatusCommand(string[] args)
        {
            // GetStatus refreshes the cached ServiceController before reading its Status.
            Console.WriteLine(_serviceController.ServiceName +
                              " service is " + _serviceController.GetStatus());
            Console.WriteLine();
        }

        /// <summary>
        /// A null service means no controller was created, which happens outside Windows, and the
        /// status line then reads "not installed". Running or StartPending counts as already
        /// running; otherwise Start is followed by WaitForStatus with no timeout, which blocks
        /// until the service reports Running.
        /// </summary>
        private void StartServiceCommand(string[] args)
        {
            var service = _serviceController.GetService();
            if (service == null)
            {
                PrintStatusCommand(null);
                return;
            }
            if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running
                || service.Status == System.ServiceProcess.ServiceControllerStatus.StartPending)
            {
                Console.WriteLine(service.ServiceName + " is already running");
                Console.WriteLine();
                return;
            }

            service.Start();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running);
            PrintStatusCommand(null);
        }

        /// <summary>
        /// Mirrors StartServiceCommand: Stopped or StopPending counts as already stopped, and the
        /// wait for Stopped has no time limit.
        /// </summary>
        private void StopServiceCommand(string[] args)
        {
            var service = _serviceController.GetService();
            if (service == null)
            {
                PrintStatusCommand(null);
                return;
            }
            if (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped
                || service.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
            {
                Console.WriteLine(service.ServiceName + " is already stopped");
                Console.WriteLine();
                return;
            }

            service.Stop();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
            PrintStatusCommand(null);
        }

        /// <summary>
        /// Checks for each missing value in turn, so the message names the first one that is
        /// absent. Archive paths get 1-based keys from i - 2: "--attach db C:\db.dbp D:\fa1" stores
        /// D:\fa1 as filearchivepath1.
        /// </summary>
        private void AttachDatabase(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(cDatabaseMissedMessage);
                return;
            }

            if (args.Length < 3)
            {
                Console.WriteLine(cDatabasePathMissedMessage);
                return;
            }

            if (args.Length < 4)
            {
                Console.WriteLine(cFileArchiveFolderOrMarkerMissedMessage);
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args[PipeConstants.DB_NAME_PARAM] = args[1];
            command.Args[PipeConstants.DB_PATH_PARAM] = args[2];
            for (var i = 3; i < args.Length; i++)
                command.Args[PipeConstants.FA_PATH_PREFIX + (i-2).ToString()] = args[i];

            _commandSender.SendToServer(command);
            Console.WriteLine();
        }
    }
}
