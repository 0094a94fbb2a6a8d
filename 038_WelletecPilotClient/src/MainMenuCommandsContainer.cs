/*
 * Provides the main menu's commands before the main view model exists. Each property is a
 * ForwardingCommand holding a selector that picks one command from MainViewModelBase. On every
 * CanExecute and Execute call, the current main window's DataContext is read again. The menu
 * therefore follows whatever view model the window holds at that moment, and stays disabled and
 * inert while it holds none.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The main menu's commands, made in the main window's XAML (026's MainView) before its view
    /// model stands: each command passes its calls on to the same command of the view model the
    /// main window shows (MainViewModelBase) at the time of the call.
    /// </summary>
    public class MainMenuCommandsContainer : IMainMenuCommandsContainer
    {
        public ICommand ShowConnectionSettingsCommand { get; } = new ForwardingCommand(vm => vm.ShowConnectionSettingsCommand);
        public ICommand ShowClientOptionsDialogCommand { get; } = new ForwardingCommand(vm => vm.ShowClientOptionsDialogCommand);
        public ICommand ShowOptionsDialogCommand { get; } = new ForwardingCommand(vm => vm.ShowOptionsDialogCommand);
        public ICommand ShowCommonSettingsDialogCommand { get; } = new ForwardingCommand(vm => vm.ShowCommonSettingsDialogCommand);
        public ICommand ShowExtensionsExplorerCommand { get; } = new ForwardingCommand(vm => vm.ShowExtensionsExplorerCommand);
        public ICommand ShowHelpCommand { get; } = new ForwardingCommand(vm => vm.ShowHelpCommand);
        public ICommand ShowAboutDialogCommand { get; } = new ForwardingCommand(vm => vm.ShowAboutDialogCommand);
        public ICommand ShowDocumentTemplatesManagerCommand { get; } = new ForwardingCommand(vm => vm.ShowDocumentTemplatesManagerCommand);
        public ICommand ExitCommand { get; } = new ForwardingCommand(vm => vm.ExitCommand);
        public ICommand ShowCacheManagementCommand { get; } = new ForwardingCommand(vm => vm.ShowCacheManagementCommand);

        private class ForwardingCommand : ICommand
        {
            private readonly Func<MainViewModelBase, ICommand> _command;

            public ForwardingCommand(Func<MainViewModelBase, ICommand> command)
            {
                _command = command;
            }

            /// <summary>
            /// Resolved on each access, never cached, so a replaced DataContext takes effect at
            /// once.
            /// </summary>
            private ICommand Target
            {
                get
                {
                    var viewModel = Application.Current?.MainWindow?.DataContext as MainViewModelBase;
                    return viewModel == null ? null : _command(viewModel);
                }
            }

            public event EventHandler CanExecuteChanged
            {
                // Hooks WPF's CommandManager.RequerySuggested, so menu items requery on the
                // framework's input and focus triggers rather than on the target command's own
                // event.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                // No application, main window or MainViewModelBase gives false, so the item is
                // disabled.
                return Target?.CanExecute(parameter) ?? false;
            }

            public void Execute(object parameter)
            {
                // With no target the call does nothing.
                Target?.Execute(parameter);
            }
        }
    }
}
