/*
 * Sends update commands to the local updater service over a named pipe. Each public method first
 * starts the pipe client, then builds a PipeCommand from a command name and string arguments and
 * sends it. UnzipPackage returns the reply, and the other methods discard it. Starting a client
 * update also launches the visual progress tool before the command goes out. Dispose stops the
 * pipe and drops the client, so the object is not usable afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.UpdateManager
{
    // подключение к загрузчику
    public class PilotUpdaterConnection : IServerUpdater, IDisposable, IClientUpdater
    {
        /// <summary>
        /// Used only to log the warning when the visual tool fails to start.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PilotUpdaterConnection));

        private PipeClient _pipeClient;

        public PilotUpdaterConnection()
        {
            _pipeClient = new PipeClient("welletec_pilot_updater_pipe");
        }

        /// <summary>
        /// Sends the server-update command with a fixed service name plus the package path, tag and
        /// environment.
        /// </summary>
        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "StartUpdateServer",
                Args =
                {
                    ["serviceName"] = "PilotServer",
                    ["zipPath"] = updatePath,
                    ["searchTag"] = serverTag,
                    ["environment"] = environment
                }
            };
            _pipeClient.SendMessage(cmdMessage);
        }

        public void StartUpdateClient(int processId, string userLogin, string appPath, string packagePath)
        {
            // TryToStart turns a pipe that fails to start into an Exception before any window is
            // launched or command is sent.
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "StartClientUpdate",
                Args =
                {
                    ["attachedAppId"] = processId.ToString(),
                    ["userLogin"] = userLogin,
                    ["appPath"] = appPath,
                    ["packagePath"] = packagePath
                }
            };
            // The tool is launched before the command is sent. StartVisualTool catches its own
            // errors, so a missing tool never blocks the update.
            StartVisualTool();
            _pipeClient.SendMessage(cmdMessage);
        }

        // Starts the updater's progress window from a copy of its files (the install replaces
        // the ones beside this program); the updater sends it the result and closes it. The window
        // takes its IPC id before it first idles, so an update failing at once reaches it too.
        private static void StartVisualTool()
        {
            try
            {
                var sourceFolder = AppContext.BaseDirectory;
                // The copies go to a folder in the temp directory named after the tool's
                // executable without its extension.
                var toolFolder = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(UpdaterConstants.VISUAL_UPDATER_TOOL_EXE_NAME));
                var toolFiles = new[]
                {
                    UpdaterConstants.VISUAL_UPDATER_TOOL_EXE_NAME, UpdaterConstants.VISUAL_UPDATER_TOOL_SATTELITE_ASSEMBLY_NAME,
                    UpdaterConstants.VISUAL_UPDATER_TOOL_CONFIG_NAME, UpdaterConstants.VISUAL_UPDATER_TOOL_LOG_NAME
                };
                // Each listed file is also searched for in subfolders and copied to the same
                // relative path, so files found in subfolders land in matching subfolders.
                // Existing copies are overwritten.
                foreach (var file in toolFiles.SelectMany(name => Directory.GetFiles(sourceFolder, name, SearchOption.AllDirectories)))
                {
                    var copy = Path.Combine(toolFolder, Path.GetRelativePath(sourceFolder, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy, true);
                }
                using (var window = Process.Start(new ProcessStartInfo(Path.Combine(toolFolder, UpdaterConstants.VISUAL_UPDATER_TOOL_EXE_NAME)) { UseShellExecute = false, WorkingDirectory = toolFolder }))
                {
                    // Waits up to 30 seconds for the window to become idle. Disposing the Process
                    // object only releases the handle and leaves the window running.
                    window.WaitForInputIdle(30000);
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Cannot start the visual updater tool", e);
            }
        }

        /// <summary>
        /// The only command whose reply is returned to the caller.
        /// </summary>
        public string UnzipPackage(string zipPath, string searchTag, string environment)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "UnzipPackage",
                Args = { ["zipPath"] = zipPath, ["searchTag"] = searchTag, ["environment"] = environment }
            };
            return _pipeClient.SendMessage(cmdMessage);
        }

        public void RestartClient(int processId, string userLogin, string appPath)
        {
            _pipeClient.TryToStart();
            var cmdMessage = new PipeCommand
            {
                CommandName = "RestartClient",
                Args =
                {
                    ["attachedAppId"] = processId.ToString(),
                    ["userLogin"] = userLogin,
                    ["appPath"] = appPath
                }
            };
            _pipeClient.SendMessage(cmdMessage);
        }

        public void Dispose()
        {
            // After this the client field is null, so any further command on this object fails.
            _pipeClient.Stop();
            _pipeClient = null;
        }
    }

    /// <summary>
    /// TryToStart starts the pipe client with a default timeout of 5000. It turns any start failure
    /// into an Exception whose message says the updater service is not running, followed by the
    /// original message.
    /// </summary>
    public static class PipeClientExtensions
    {
        public static void TryToStart(this PipeClient client, int timeout = 5000)
        {
            try
            {
                client.Start(timeout);
            }
            catch (Exception e)
            {
                throw new Exception("Pilot Updater service is not running" + e.Message);
            }
        }
    }
}
