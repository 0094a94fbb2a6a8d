/*
 * Restarts the client so that an update installs. Execute first closes the view. It then passes
 * the current process id, the Windows user name, the application path and a located msi file to a
 * PilotUpdaterConnection. After that it asks the client to shut down. Any exception from these
 * steps goes to the listener as a client update error, and the shutdown is skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Welletec.Pilot.UpdateManager.Properties;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.UpdateManager.Commands
{
    internal class RestartAndUpdateCommand : SimpleCommand
    {
        private readonly IUpdatableClient _updatableClient;
        private readonly IUpdatableApp _updatableApp;
        private readonly IClientUpdateListener _updateListener;
        private readonly Action _closeView;

        public RestartAndUpdateCommand(IUpdatableClient updatableClient, IUpdatableApp updatableApp, IClientUpdateListener updateListener, Action closeView)
        {
            _updatableClient = updatableClient;
            _updatableApp = updatableApp;
            _updateListener = updateListener;
            _closeView = closeView;
            Caption = Resources.RestartCommandCaption;
        }

        /// <summary>
        /// Overload for callers with no view to close; it passes a do-nothing action.
        /// </summary>
        public RestartAndUpdateCommand(IUpdatableClient updatableClient, IUpdatableApp updatableApp, IClientUpdateListener updateListener)
            : this(updatableClient, updatableApp, updateListener, () => { })
        { }

        public override void Execute()
        {
            try
            {
                // The view closes before the updater call, so if that call throws, the view stays
                // closed and only the error is reported.
                _closeView.Invoke();

                using (var updater = new PilotUpdaterConnection())
                {
                    var processId = Process.GetCurrentProcess().Id;
                    var user = WindowsIdentity.GetCurrent();
                    // When no identity is available, an empty user name is sent.
                    var userName = user == null ? string.Empty : user.Name;

                    // FindFirstUpdateFile can return null, and that null is passed on unchanged.
                    updater.StartUpdateClient(processId, userName, _updatableApp.GetApplicationPath(), FindFirstUpdateFile());
                }
                _updatableClient.BeginShutdown();
            }
            catch (Exception ex)
            {
                _updateListener.ClientUpdateError(ex);
            }
        }

        /// <summary>
        /// возвращает путь к первому найденному msi файлу
        /// в папке LocalUpdatePath с заданным тегом
        /// </summary>
        private string FindFirstUpdateFile()
        {
            try
            {
                var files = Directory.GetFiles(_updatableApp.GetLocalUpdatePath());

                // The match ignores case because both sides are lowercased: tag "Pilot" and
                // platform "X64" give "pilotx64.msi".
                var expectedFileName = $"{_updatableApp.GetTag().ToLower()}{_updatableApp.GetPlatform().ToLower()}.msi";

                // When no file matches, this returns null without reporting anything; only
                // exceptions reach DownloadUpdateError.
                return files.FirstOrDefault(f => new FileInfo(f).Name.ToLower().Equals(expectedFileName));
            }
            catch (Exception)
            {
                // Reached when listing the folder throws, for example when the path does not
                // exist.
                _updateListener.DownloadUpdateError("No update file with tag: " + _updatableApp.GetTag() + ", path = " + _updatableApp.GetLocalUpdatePath());
                return null;
            }
        }
    }
}
