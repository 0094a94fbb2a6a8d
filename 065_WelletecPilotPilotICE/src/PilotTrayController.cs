/*
 * Builds the tray icon's context menu from the main view model's settings and commands. The menu
 * holds, in order: auto-start and notification toggles; about and help; connection settings and
 * options; notifications while any are counted; the projects explorer and storage items only while
 * the client is online or connecting; a show/hide toggle chosen from the main window's current
 * visibility; exit; a hidden item carrying the storage path; and finally the plugin items. One
 * item is marked default: connection settings when the connection is in error, otherwise
 * notifications when there are some, otherwise the show/hide toggle.
 */
using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.PilotICE
{
    internal class PilotTrayController : TrayController
    {
        private readonly MainViewModel _mainViewModel;

        public PilotTrayController(MainViewModel mainViewModel, IContextThreadDispatcher dispatcher, IExtensionsObserver extensions)
            :base(mainViewModel, dispatcher, extensions)
        {
            _mainViewModel = mainViewModel;
        }

        protected override void BuildContextMenu(IContextMenuBuilder contextMenu)
        {
            // The default is decided once, before any item is added, from the base's
            // _connectionState and _notificationsCount.
            Command command = GetDefaultCommand();

            // The checkable items take their checked state from the settings service at the moment
            // the menu is built.
            contextMenu.AddCheckableItem("miAutoStart")
                .WithIsChecked(_mainViewModel.SettingsService.IsAutoRun)
                .WithCommand(_mainViewModel.ToggleStartAtBootCommand);

            contextMenu.AddCheckableItem("miShowNotificationsCheck")
                .WithIsChecked(_mainViewModel.SettingsService.ShowNotifications)
                .WithCommand(_mainViewModel.ToggleShowNotificationsCommand);

            contextMenu.AddSeparator();
            
            contextMenu.AddItem("miAboutDialog")
                .WithCommand(_mainViewModel.ShowAboutDialogCommand)
                .WithCommandParameter(DialogShowMode.AsIndependentWindow);
            
            contextMenu.AddItem("miHelp").WithCommand(_mainViewModel.ShowHelpCommand);

            contextMenu.AddSeparator();

            // lastItem always holds the most recent candidate for the default item, so MakeDefault
            // can be called on it right after the matching check.
            IMenuItemBuilder lastItem = contextMenu.AddItem("miConnectionSettings")
                .WithCommand(_mainViewModel.ShowConnectionSettingsCommand)
                .WithCommandParameter(DialogShowMode.AsIndependentWindow);

            if (command == Command.ConnectionSettings)
                lastItem.MakeDefault();

            contextMenu.AddItem("miOptions").WithCommand(_mainViewModel.ShowOptionsDialogCommand);

            // If the count is zero, lastItem still refers to connection settings.
            // GetDefaultCommand cannot return ShowNotifications in that case, because it tests the
            // same count.
            if (_notificationsCount > 0)
                lastItem = contextMenu.AddItem("miShowNotifications").WithCommand(_mainViewModel.ShowNotificationsCommand);

            if (command == Command.ShowNotifications)
                lastItem.MakeDefault();

            if (_mainViewModel.ClientConnectionState == ClientConnectionState.Online ||
                _mainViewModel.ClientConnectionState == ClientConnectionState.Connecting)
            {
                contextMenu.AddItem("miShowProjectsExplorer").WithCommand(_mainViewModel.ShowProjectsExplorerCommand);
                contextMenu.AddItem("miOpenStorage").WithCommand(_mainViewModel.OpenStorageCommand);
            }

            Window mainWindow = Application.Current.MainWindow;
            // A minimized window counts as hidden. For example, when the window is visible but
            // minimized, the toggle carries ShowMainViewCommand.
            bool isVisible = mainWindow.IsVisible && mainWindow.WindowState != WindowState.Minimized;

            lastItem = contextMenu.AddItem("miToggleMainViewVisibility")
                .WithCommand(isVisible ? _mainViewModel.HideMainViewCommand : _mainViewModel.ShowMainViewCommand)
                .WithCommandParameter(mainWindow);
            
            if (command == Command.ToggleMainViewVisibility)
                lastItem.MakeDefault();

            contextMenu.AddSeparator();
            contextMenu.AddItem("miExit").WithCommand(_mainViewModel.ExitCommand);
            // This item is never shown; its header only carries the storage path.
            contextMenu.AddItem("miStoragePath").WithIsVisible(false)
                .WithHeader(_mainViewModel.StoragePath);

            // Plugin items are added after every built-in item.
            BuildPluginContextMenu(contextMenu);
        }

        private Command GetDefaultCommand()
        {
            // An error takes precedence over pending notifications. With an error and 3
            // notifications, connection settings becomes the default.
            if (_connectionState == ClientConnectionState.Error)
                return Command.ConnectionSettings;

            if (_notificationsCount > 0)
                return Command.ShowNotifications;

            return Command.ToggleMainViewVisibility;
        }

        private enum Command
        {
            ConnectionSettings,
            ToggleMainViewVisibility,
            ShowNotifications
        }
    }
}
