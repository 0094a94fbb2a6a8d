/*
 * Command-line front end of the admin client. RegisterCommands fills a table of CommandParams and
 * must run before InvokeCommand. InvokeCommand finds the entry whose names include the first
 * argument and runs its handler. The service commands go through a platform service controller.
 * The rest are packed into a PipeCommand and sent over the admin pipe by CommandSender. Help is
 * printed from the same table, so a new entry shows up there as well.
 */
using Welletec.Pilot.BimServer.pBimAdmin.BimServiceController;
using Welletec.Pilot.BimServer.Worker.Pipe;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;


namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandsController : IDisposable
    {
        private readonly string _appName;
        private readonly CommandSender _commandSender;
        /// <summary>
        /// Registration order is both the order help prints and the order lookups try; the first
        /// entry holding a matching name wins.
        /// </summary>
        private readonly List<CommandParams> _commands = new List<CommandParams>();
        /// <summary>
        /// The worker's service (systemd unit on Linux, Windows service) that --start and --stop drive.
        /// </summary>
        private const string ServiceName = "Pilot-BIM-Server";

        public CommandsController(string appName, CommandSender commandSender)
        {
            _appName = appName;
            _commandSender = commandSender;
        }

        /// <summary>
        /// The commands of the worker's admin pipe, with the argument names it reads.
        /// </summary>
        public void RegisterCommands()
        {
            _commands.Add(new CommandParams { Names = new List<string> { "-h", "-?", "--help" }, Description = "Show help.", Params = new List<string>(), Function = PrintHelpCommand });
            // Both service commands ignore their arguments; the status given is the one
            // ControlService checks before acting and then waits for.
            _commands.Add(new CommandParams { Names = new List<string> { "--start" }, Description = "Start Pilot-BIM-Server service", Params = new List<string>(), Function = args => ControlService(ServiceStatus.Running, c => c.Start()) });
            _commands.Add(new CommandParams { Names = new List<string> { "--stop" }, Description = "Stop Pilot-BIM-Server service", Params = new List<string>(), Function = args => ControlService(ServiceStatus.Stopped, c => c.Stop()) });
            // Params are help labels only, and the brackets spread over several labels mark the
            // whole group as optional. The names given to SendCommand become the keys of
            // PipeCommand.Args, in the order the values must be typed.
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_CONNECT_COMMAND, PipeCommandNames.CONNECT_COMMAND }, Description = "Connect Pilot-BIM-Server to Pilot-Server and save the connection (without parameters: with the saved one)",
                Params = new List<string> { "[{url}", "{login}", "{password}]" }, Function = args => SendCommand(args, "url", "login", "password") });
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_VERSION_COMMAND, PipeCommandNames.VERSION_COMMAND }, Description = "Show Pilot-BIM-Server version", Params = new List<string>(), Function = args => SendCommand(args) });
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_STATUS_COMMAND, PipeCommandNames.STATUS_COMMAND }, Description = "Show Pilot-BIM-Server status and connection", Params = new List<string>(), Function = args => SendCommand(args) });
            // Without a count the command is sent with no arguments; with one value, all of its
            // single argument is present.
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_THREADS_COUNT_COMMAND, PipeCommandNames.THREADS_COUNT_COMMAND }, Description = "Show or set the number of processing threads (0: automatic)",
                Params = new List<string> { "[{count}]" }, Function = args => SendCommand(args, "count") });
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_COLLISION_DETECTOR_THREADS_COUNT_COMMAND, PipeCommandNames.COLLISION_DETECTOR_THREADS_COUNT_COMMAND }, Description = "Show or set the number of collision detection threads (0: automatic)",
                Params = new List<string> { "[{count}]" }, Function = args => SendCommand(args, "count") });
            // All four values or none must be given: typing only a hostname and a port prints
            // "Parameters are missing: username password".
            _commands.Add(new CommandParams { Names = new List<string> { PipeCommandNames.SHORT_CONNECT_RABBIT_MQ_COMMAND, PipeCommandNames.CONNECT_RABBIT_MQ_COMMAND }, Description = "Set the RabbitMQ connection and reconnect (without parameters: remove it)",
                Params = new List<string> { "[{hostname}", "{port}", "{username}", "{password}]" }, Function = args => SendCommand(args, "hostname", "port", "username", "password") });
        }

        /// <summary>
        /// Returns false when there are no arguments or the first one names no command.
        /// </summary>
        public bool InvokeCommand(string[] args)
        {
            // Matching is exact and case-sensitive through List.Contains. An empty args yields
            // null without reading args[0].
            var command = args.Length > 0 ? _commands.FirstOrDefault(c => c.Names.Contains(args[0])) : null;
            if (command == null)
            {
                return false;
            }

            // The handler gets the whole array, command name included, so handlers read their
            // values from index 1.
            command.Function(args);
            return true;
        }

        /// <summary>
        /// args[0] goes as the command name, the rest under the given argument names: all of them
        /// or none, as the worker reads either.
        /// </summary>
        private void SendCommand(string[] args, params string[] argNames)
        {
            // Only a partial set is refused. With just the command name (Length 1) nothing is
            // checked, and values beyond argNames are dropped by the loop bound. E.g. "-c url
            // login" has Length 3, and 3 - 1 = 2 < 3, so "Parameters are missing: password" is
            // printed.
            if (args.Length > 1 && args.Length - 1 < argNames.Length)
            {
                Console.WriteLine("Parameters are missing: " + string.Join(" ", argNames.Skip(args.Length - 1)));
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            // Stores args[i + 1] under argNames[i]; e.g. "-t 4" puts "4" under "count".
            for (var i = 0; i < argNames.Length && i + 1 < args.Length; i++)
                command.Args[argNames[i]] = args[i + 1];

            // Uses CommandSender's default 1000 ms connect timeout; a timeout or other failure is
            // printed there rather than thrown here.
            _commandSender.SendToServer(command);
            Console.WriteLine();
        }

        /// <summary>
        /// Starts or stops the worker's service unless it is there already, waits for it and prints
        /// its status; a missing service or service manager is printed as its message.
        /// </summary>
        private void ControlService(ServiceStatus status, Action<IBimServiceController> action)
        {
            try
            {
                // The controller is disposed after use, which on Windows disposes the underlying
                // ServiceController.
                using (var controller = new BimServiceControllerFactory().CreateServiceController(ServiceName))
                {
                    // Acting only when the state differs avoids calling Start on a running service
                    // or Stop on a stopped one.
                    if (controller.GetStatus() != status)
                    {
                        action(controller);
                        // Neither platform's wait has a timeout, so the command returns only once
                        // the state is reached.
                        controller.WaitForStatus(status);
                    }
                    // Status is read again, so the label reflects the state after any waiting.
                    Console.WriteLine(controller.ServiceName + ": " + controller.GetStatus().StatusToString());
                }
            }
            catch (Exception ex)
            {
                // Only the message is printed, e.g. the systemctl stderr text or the not-found
                // message from GetStatus.
                Console.WriteLine(ex.Message);
            }
            Console.WriteLine();
        }

        private void PrintHelpCommand(string[] args)
        {
            Console.WriteLine(_appName + " command-line client of Pilot-BIM-Server.");
            Console.WriteLine();
            Console.WriteLine($"Usage: {_appName} <command> [args]");
            Console.WriteLine("Available commands:");
            foreach (var commandParam in _commands)
            {
                var sb = new StringBuilder();
                // E.g. a tab, then "-t,--threads [{count}] - Show or set the number of processing
                // threads (0: automatic)".
                sb.Append("\t" + string.Join(",", commandParam.Names));
                var param = string.Join(" ", commandParam.Params);
                // The space is added only when there are labels, so a command without any prints
                // as "names - description".
                if (!string.IsNullOrEmpty(param))
                    sb.Append(" ");
                sb.Append(param);
                sb.Append(" - ");
                sb.Append(commandParam.Description);
                Console.WriteLine(sb.ToString());
            }
            Console.WriteLine();
        }

        public void Dispose()
        {
        }
    }
}
