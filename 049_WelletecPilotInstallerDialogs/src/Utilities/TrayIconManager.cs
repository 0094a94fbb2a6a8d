/*
 * Launches an external tray tool when the engine's IsShowTrayIcon string variable parses as true.
 * ShowTrayIcon waits five seconds and chooses the tool path by OS minor version. It builds
 * arguments from the product name and a numeric state, then runs the tool hidden and blocks until
 * it exits.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Welletec.Pilot.Installer.Dialogs.Utilities
{
    internal class TrayIconManager
    {
        private readonly string productName;
        private readonly Engine engine;

        private const string WIN7_TOOL_FOLDER = @"TrayTools\Win7";
        private const string WIN8_TOOL_FOLDER = @"TrayTools\Win8";
        private const string TRAY_TOOL_FILENAME = "TrayManager.exe";

        public TrayIconManager(string productName, Engine engine)
        {
            this.productName = productName;
            this.engine = engine;
        }

        public void ShowTrayIcon()
        {
            bool value;
            // Only a case-insensitive "true" or "false" parses, and only true proceeds; any other
            // text skips the tool.
            if (bool.TryParse(engine.StringVariables["IsShowTrayIcon"], out value) && value)
            {
                // This blocks the calling thread for five seconds, and RunProcess then blocks it
                // again until the tool exits.
                Thread.Sleep(5000);
                RunProcess(GetToolFilename(), GetParametrs(TrayIconState.Show));
            }
        }

        private string GetToolFilename()
        {
            var folderName = WIN8_TOOL_FOLDER;
            // Only Minor is compared: version 6.1 gives Win7, and 6.2 or 6.3 gives Win8.
            if (Environment.OSVersion.Version.Minor <= 1)
            {
                folderName = WIN7_TOOL_FOLDER;
            }

            // The path resolves against the application base directory, not the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folderName, TRAY_TOOL_FILENAME);
        }

        private string GetParametrs(TrayIconState state)
        {
            // For example, product "X" with Show gives -t "X" 2; the quotes keep a name with
            // spaces as one argument.
            return $@"-t ""{productName}"" {(int)state}";
        }

        private static int RunProcess(string fileName, string param)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = fileName,
                    Arguments = param,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            process.Start();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    /// <summary>
    /// GetParametrs passes these as the numbers 0, 1 and 2.
    /// </summary>
    internal enum TrayIconState
    {
        Hide,
        ShowOnlyNotification,
        Show
    }
}
