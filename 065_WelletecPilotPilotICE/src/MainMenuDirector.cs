using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.PilotICE
{
    /// <summary>
    /// Заполняет меню для <see cref="ContextMenuBuilder"/>.
    /// </summary>
    internal class MainMenuDirector : ContextMenuDirectorBase
    {
        private readonly IMainMenuCommandsContainer _commandsContainer;

        /// <summary>
        /// Создает новый экземпляр <see cref="MainMenuDirector"/>
        /// </summary>
        /// <param name="commandsContainer">
        /// Контейнер команд
        /// </param>
        public MainMenuDirector(IMainMenuCommandsContainer commandsContainer)
        {
            // The container is required because every item below takes its command from it.
            if (commandsContainer == null) throw new ArgumentNullException("commandsContainer");
            _commandsContainer = commandsContainer;
        }

        /// <summary>
        /// Вызывает вспомогательные методы в определенном порядке для прямого построения объекта на основе данных контекстного меню.
        /// </summary>
        /// <param name="contextMenu">
        /// Строитель объекта.
        /// </param>
        protected internal override void Construct(IContextMenuBuilder contextMenu, System.Windows.FrameworkElement target)
        {
            // All items below go into the "Service" submenu rather than the top-level menu bar.
            IContextMenuBuilder lastBlock = contextMenu
                .AddItem("mniService").WithHeader(LocalizationResources.MenuServiceHeader).CreateSubMenu();

            // Dialogs opened from the main menu are attached to the main window, unlike the tray
            // menu which opens them as independent windows.
            lastBlock
                .AddItem("mniConnSettings")
                .WithCommand(_commandsContainer.ShowConnectionSettingsCommand)
                .WithCommandParameter(DialogShowMode.AttachedToMainWindow);

            lastBlock.AddItem("mniOptions").WithCommand(_commandsContainer.ShowOptionsDialogCommand);

            lastBlock.AddSeparator();

            lastBlock.AddItem("mniHelp").WithCommand(_commandsContainer.ShowHelpCommand);

            lastBlock
                .AddItem("mniAbout")
                .WithCommand(_commandsContainer.ShowAboutDialogCommand)
                .WithCommandParameter(DialogShowMode.AttachedToMainWindow);

            // Exit stays last, set apart by a separator.
            lastBlock.AddSeparator();
            lastBlock.AddItem("mniExit").WithCommand(_commandsContainer.ExitCommand);
        }
    }
}
