/*
 * Serves as the view model of a server manager tab. It builds a server-operations child and a
 * settings child from the injected services and exposes both as tab contents. It passes itself to
 * both children, and OnError shows the message of any reported exception in Info. The paired
 * ManagerView registers itself through SetManagerView, so Dispose can tear down the children and
 * that view together on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ServerManagerTab;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Manager.ServerOperationsTabView;
using Welletec.Pilot.BimViewer.Manager.SettingsTabView;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Manager
{
    public class ManagerViewModel: PropertyChangedBase, IRequestExceptionListener, IServerManagerTab
    {
        private readonly IDialogService _dialogService;
        private IDisposable _managerView;
        private string _info;
        /// <summary>
        /// Starts as true, so a first SetIsActive(true) changes nothing and is not forwarded.
        /// </summary>
        private bool _isActive = true;

        public ManagerViewModel(Guid id,
            IBimSettingsProvider settingsProvider, 
            IObjectsRepository repository, 
            IObjectModifier modifier, 
            IDialogService dialogService,
            IServerManagerService serverManagerService,
            ISecurityService securityService)
        {
            Id = id;
            _dialogService = dialogService;
            ServerOperationsViewModel = new ServerOperationsViewModel(repository, dialogService.Dispatcher, this, serverManagerService, securityService, dialogService);
            SettingsViewModel = new SettingsViewModel(repository, dialogService, securityService, settingsProvider, 
                modifier, BimGlobalSettings.SettingsObjectId, Guid.Empty, null, this, 
                serverManagerService); 
        }

        public Guid Id { get; }
        
        /// <summary>
        /// Forwards only real changes, and only to the server-operations child; the settings child
        /// is not told.
        /// </summary>
        public void SetIsActive(bool value)
        {
            if (value == _isActive)
                return;
            
            _isActive = value;
            ServerOperationsViewModel.SetIsActive(_isActive);
        }
        

        /// <summary>
        /// Builds a new list on each read, in display order with server operations first and
        /// settings second, but holds the same child instances every time.
        /// </summary>
        public List<object> Tabs => new List<object>
        {
            ServerOperationsViewModel,
            SettingsViewModel
        };

        public ServerOperationsViewModel ServerOperationsViewModel { get; }

        public SettingsViewModel SettingsViewModel { get; }
        
        public string Info
        {
            get => _info;
            private set
            {
                _info = value;
                NotifyOfPropertyChange(nameof(Info));
            }
        }

        public void OnError(Exception e)
        {
            // Reporting null clears a previously shown error message.
            if (e == null)
            {
                Info = null;
                return;
            }

            Info = e.Message;
        }
        
        public void ShowSettingsTab()
        {
            SettingsViewModel.IsTabSelected = true;
        }

        public void SetManagerView(IDisposable managerView)
        {
            _managerView = managerView;
        }

        public bool IsUnloading { get; private set; }

        public void Dispose()
        {
            // Queued on the dialog dispatcher, so any thread may call Dispose. IsUnloading is
            // raised before the children and the view are disposed, so anything bound to it can
            // react first, for example by saving state.
            _dialogService.Dispatcher.BeginInvoke(new Action(() =>
            {
                IsUnloading = true;
                NotifyOfPropertyChange(nameof(IsUnloading));
                ServerOperationsViewModel?.Dispose();
                _managerView?.Dispose();
                SettingsViewModel?.Dispose();
            }));
        }
    }
}
