/*
 * Restarts the client without installing anything. Execute closes the view and hands the current
 * process id, the Windows user name and the application path to
 * PilotUpdaterConnection.RestartClient. It then begins the client shutdown. The steps match
 * RestartAndUpdateCommand except that no update file is looked up. A failure at any step goes to
 * ClientUpdateError, and the shutdown does not start.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using Welletec.Pilot.UpdateManager.Properties;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.UpdateManager.Commands
{
    internal class RestartCommand : SimpleCommand
    {
        private readonly IUpdatableClient _updatableClient;
        private readonly IUpdatableApp _updatableApp;
        private readonly IClientUpdateListener _updateListener;
        private readonly Action _closeView;

        public RestartCommand(IUpdatableClient updatableClient, IUpdatableApp updatableApp, IClientUpdateListener updateListener, Action closeView)
        {
            _updatableClient = updatableClient;
            _updatableApp = updatableApp;
            _updateListener = updateListener;
            _closeView = closeView;
            Caption = Resources.RestartCommandCaption;
        }

        public RestartCommand(IUpdatableClient updatableClient, IUpdatableApp updatableApp, IClientUpdateListener updateListener)
            : this(updatableClient, updatableApp, updateListener, () => { })
        { }

        public override void Execute()
        {
            try
            {
                // Runs before the updater call, so the view is gone even when the restart request
                // fails.
                _closeView.Invoke();
                using (var updater = new PilotUpdaterConnection())
                {
                    var processId = Process.GetCurrentProcess().Id;
                    var user = WindowsIdentity.GetCurrent();
                    // A null identity sends an empty user name.
                    var userName = user == null ? string.Empty : user.Name;

                    // The updater receives the id of this process, presumably so it can tell when
                    // this instance has exited.
                    updater.RestartClient(processId, userName, _updatableApp.GetApplicationPath());
                }
                // Reached only if RestartClient returned without throwing.
                _updatableClient.BeginShutdown();
            }
            catch (Exception ex)
            {
                _updateListener.ClientUpdateError(ex);
            }
        }
    }
}
