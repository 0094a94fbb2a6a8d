/*
 * Groups the main menu commands as read-only ICommand members: connection, client and general
 * options, common settings, extensions explorer, help, about, document templates manager, cache
 * management and exit.
 */
using System.Windows.Input;

namespace Welletec.Pilot.Client
{
    public interface IMainMenuCommandsContainer
    {
        ICommand ShowConnectionSettingsCommand { get; }
        ICommand ShowClientOptionsDialogCommand { get; }
        ICommand ShowOptionsDialogCommand { get; }
        ICommand ShowCommonSettingsDialogCommand { get; }
        ICommand ShowExtensionsExplorerCommand { get; }
        ICommand ShowHelpCommand { get; }
        ICommand ShowAboutDialogCommand { get; }
        ICommand ShowDocumentTemplatesManagerCommand { get; }
        ICommand ExitCommand { get; }
        ICommand ShowCacheManagementCommand { get; }
    }
}
