/*
 * Entry point: registers the admin commands, runs the one named by the first argument, and prints
 * a help hint when none matches.
 */
using System;
using System.IO;

namespace Welletec.Pilot.ServerAdmin
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // The executable's own name, without its extension, is shown in the help text and the
            // hint.
            var appName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            using (var controller = new CommandsController(appName, new CommandSender()))
            {
                controller.RegisterCommands();
                if (!controller.InvokeCommand(args))
                {
                    Console.WriteLine("Type '" + appName + " --help, -h, -?' for help.");
                    Console.WriteLine();
                }
            }
        }
    }
}
