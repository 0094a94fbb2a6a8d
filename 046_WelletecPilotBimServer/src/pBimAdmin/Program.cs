using System;
using System.IO;

namespace Welletec.Pilot.BimServer.pBimAdmin
{
    /// <summary>
    /// The BIM admin tool's start: runs one command of the command line against the worker's
    /// admin pipe.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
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
