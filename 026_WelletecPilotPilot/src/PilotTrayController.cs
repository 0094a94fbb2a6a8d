/*
 * Tray icon controller for the Pilot client. It builds the tray context menu from the
 * MainViewModel's commands and settings. GetDefaultCommand picks which item is marked as default
 * from the connection state, the notification count and whether a notification window is open.
 * Window-visibility items depend on the main window's current state, and extension-supplied items
 * are appended last.
 */
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VirtualFileSystem;
using System.Windows;

namespace Welletec.Pilot.Pilot
{
	class PilotTrayController : TrayController
	{
		private readonly MainViewModel _mainViewModel;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// The base controller receives the dialog service's UI thread dispatcher.
        /// </summary>
        public PilotTrayController(MainViewModel mainViewModel, IDialogService dialogService, IExtensionsObserver extensions)
            : base(mainViewModel, dialogService.UiThreadDispatcher, extensions)
		{
			_mainViewModel = mainViewModel;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Candidates for the menu's default item, chosen by GetDefaultCommand.
        /// </summary>
        private enum Command { ConnectionSettings, ToggleMainViewVisibility, ShowNotifications }


        /// <summary>
        /// Rebuilds the whole menu in a fixed order: the settings toggles, about and help,
        /// connection settings, the options submenu, notifications, storage items, window
        /// visibility, and finally Exit followed by extension items.
        /// </summary>
        protected override void BuildContextMenu(IContextMenuBuilder contextMenu)
        {
            var command = GetDefaultCommand();

            contextMenu
                .AddCheckableItem("miAutoStart")
                .WithIsChecked(_mainViewModel.SettingsService.IsAutoRun)
                .WithCommand(_mainViewModel.ToggleStartAtBootCommand);

            contextMenu
                .AddCheckableItem("miShowNotificationsCheck")
                .WithIsChecked(_mainViewModel.SettingsService.ShowNotifications)
                .WithCommand(_mainViewModel.ToggleShowNotificationsCommand);

            contextMenu.AddSeparator();

            contextMenu.AddItem("miAboutDialog")
                .WithCommand(_mainViewModel.ShowAboutDialogCommand)
                .WithCommandParameter(DialogShowMode.StartupView);

            contextMenu.AddItem("miHelp")
                .WithCommand(_mainViewModel.ShowHelpCommand);
           
            contextMenu.AddSeparator();

            // Kept in a variable so it can be marked default when the client is in the error
            // connection state.
            var conectionSettingsItem = contextMenu.AddItem("miConnectionSettings")
                .WithCommand(_mainViewModel.ShowConnectionSettingsCommand)
                .WithCommandParameter(DialogShowMode.StartupView);
                
            if (command == Command.ConnectionSettings)
                conectionSettingsItem.MakeDefault();
                
			var optionsItem = contextMenu.AddItem("miOptions").WithHeader(VisualElements.Properties.Resources.SettingsCommandCaption).CreateSubMenu();
            optionsItem.AddItem("mniClientOptions").WithCommand(_mainViewModel.ShowClientOptionsDialogCommand);
            // The common settings item is shown only while its command is enabled.
            optionsItem.AddItem("mniCommonSettings").WithCommand(_mainViewModel.ShowCommonSettingsDialogCommand).BindVisibleToEnabled();
            optionsItem.AddItem("mniExtensions").WithCommand(_mainViewModel.ShowExtensionsExplorerCommand);
            optionsItem.AddItem("mniDocumentTemplatesManager").WithCommand(_mainViewModel.ShowDocumentTemplatesManagerCommand);

            // The variable is reused for the notifications item. GetDefaultCommand returns
            // ShowNotifications only when the count is positive, so in that case the MakeDefault
            // below applies to the notifications item.
            if (_notificationsCount > 0)
                conectionSettingsItem = contextMenu.AddItem("miShowNotifications").WithCommand(_mainViewModel.ShowNotificationsCommand);

            if (command == Command.ShowNotifications)
                conectionSettingsItem.MakeDefault();

            contextMenu.AddItem("miShowNotificationsManager").WithCommand(_mainViewModel.ShowNotificationsCommand)
                .WithHeader(Client.Properties.Resources.ShowNotificationsManagerCommand);

            // Projects, chats and storage items appear only when the context is initialised and
            // the client is Online or ClientOnly; in other states they are omitted.
            if (ContextWrapper.Instance.IsInitialized)
            {
                if (_mainViewModel.ClientConnectionState == Welletec.Pilot.VisualElements.Controls.ClientConnectionState.Online ||
                    _mainViewModel.ClientConnectionState == Welletec.Pilot.VisualElements.Controls.ClientConnectionState.ClientOnly)
                {
                    contextMenu.AddItem("miShowProjectsExplorer").WithCommand(_mainViewModel.ShowProjectsExplorerCommand);
                    contextMenu.AddItem("miShowChatsViewer").WithCommand(_mainViewModel.ShowChatsViewerCommand);
                    contextMenu.AddItem("miOpenStorage").WithCommand(_mainViewModel.OpenStorageCommand);
                }
            }

            // If the window's IsPreviosActive value is not a bool, it counts as false. The window
            // counts as active when it is visible, not minimised, and either active or previously
            // active. Example: visible and active gives the hide command; minimised gives the show
            // command.
            var mainWindow = System.Windows.Application.Current.MainWindow;
            bool? isInPreviosActiveMode = false;
            if (mainWindow.GetValue(Theme.Controls.PureWindow.IsPreviosActiveProperty) is bool isInPreviosActive)
            {
                isInPreviosActiveMode = isInPreviosActive;
            }
            var isMainWindowActive = mainWindow.IsVisible && mainWindow.WindowState != WindowState.Minimized && (mainWindow.IsActive || (isInPreviosActiveMode ?? false));

            var viewVisibilityItem = contextMenu.AddItem("miToggleMainViewVisibility")
                .WithCommand(isMainWindowActive ? _mainViewModel.HideMainViewCommand : _mainViewModel.ShowMainViewCommand)
                .WithCommandParameter(mainWindow);

            // For a visible window that is neither active nor previously active, the toggle item
            // shows the "show main window" header. A separate collapse item is added so the window
            // can also be hidden.
            if (mainWindow.IsVisible && !mainWindow.IsActive && !(isInPreviosActiveMode ?? false))
            {
                viewVisibilityItem.WithHeader(Client.Properties.Resources.miShowMainWindow);
                contextMenu.AddItem("miCollapseMainView").WithCommand(_mainViewModel.HideMainViewCommand).WithCommandParameter(mainWindow);
            }
            
            if (command == Command.ToggleMainViewVisibility)
                viewVisibilityItem.MakeDefault();

            contextMenu.AddSeparator();
            contextMenu.AddItem("miExit").WithCommand(_mainViewModel.ExitCommand);
            BuildPluginContextMenu(contextMenu);
        }

        

        /// <summary>
        /// Priority order: connection error first, then pending notifications when no
        /// NotificationWindow is already open, else toggling the main window.
        /// </summary>
        private Command GetDefaultCommand()
        {
            if (_connectionState == Welletec.Pilot.VisualElements.Controls.ClientConnectionState.Error)
                return Command.ConnectionSettings;

            if (_notificationsCount > 0 && _dialogService.GetStandaloneWindow(x => x is NotificationWindow) == null)
                return Command.ShowNotifications;

            return Command.ToggleMainViewVisibility;
        }
	}
}
