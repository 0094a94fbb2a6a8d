/*
 * Attached properties on a WPF Menu supply a core command container and two lists of plugin menus:
 * one through IMenu<MainViewContext> and one through the older IMainMenu interface. Whenever any
 * of the three changes, the whole menu is rebuilt, but only if a command container is present;
 * plugin lists alone build nothing. A rebuild clears the items, lets MainMenuDirector add the
 * fixed Service menu, then lets each IMenu plugin and then each IMainMenu plugin add items through
 * the same builder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.Pilot.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using VisualElementsResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.Pilot
{
    class MainMenuBuilder
    {
        public static readonly DependencyProperty MainMenuCommandsContainerProperty;
        public static readonly DependencyProperty ExtensionCommandsOldProperty;
        public static readonly DependencyProperty ExtensionCommandsProperty;

        /// <summary>
        /// All three properties share OnCommandsChanged as their change callback, so the order in
        /// which they are set does not matter. Once the container is set, each later change
        /// rebuilds the menu again.
        /// </summary>
        static MainMenuBuilder()
        {
            MainMenuCommandsContainerProperty =
                DependencyProperty.RegisterAttached("MainMenuCommandsContainer", typeof(IMainMenuCommandsContainer),
                                                    typeof(MainMenuBuilder),
                                                    new PropertyMetadata(default(IMainMenuCommandsContainer),
                                                                         OnCommandsChanged));

            ExtensionCommandsOldProperty =
                DependencyProperty.RegisterAttached("ExtensionCommandsOld", typeof(IEnumerable<IMainMenu>),
                                                    typeof(MainMenuBuilder),
                                                    new PropertyMetadata(default(IEnumerable<IMainMenu>),
                                                                         OnCommandsChanged));

            ExtensionCommandsProperty =
                DependencyProperty.RegisterAttached("ExtensionCommands",
                                                    typeof(IEnumerable<IMenu<MainViewContext>>),
                                                    typeof(MainMenuBuilder),
                                                    new PropertyMetadata(default(IEnumerable<IMenu<MainViewContext>>),
                                                                         OnCommandsChanged));
        }

        public static void SetMainMenuCommandsContainer(DependencyObject element, IMainMenuCommandsContainer value)
        {
            element.SetValue(MainMenuCommandsContainerProperty, value);
        }

        public static IMainMenuCommandsContainer GetMainMenuCommandsContainer(DependencyObject element)
        {
            return (IMainMenuCommandsContainer)element.GetValue(MainMenuCommandsContainerProperty);
        }

        public static void SetExtensionCommandsOld(DependencyObject element, IEnumerable<IMainMenu> value)
        {
            element.SetValue(ExtensionCommandsOldProperty, value);
        }

        public static IEnumerable<IMainMenu> GetExtensionCommandsOld(DependencyObject element)
        {
            return (IEnumerable<IMainMenu>)element.GetValue(ExtensionCommandsOldProperty);
        }

        public static void SetExtensionCommands(DependencyObject element, IEnumerable<IMenu<MainViewContext>> value)
        {
            element.SetValue(ExtensionCommandsProperty, value);
        }

        public static IEnumerable<IMenu<MainViewContext>> GetExtensionCommands(DependencyObject element)
        {
            return (IEnumerable<IMenu<MainViewContext>>)element.GetValue(ExtensionCommandsProperty);
        }

        /// <summary>
        /// Reads the current values of all three properties from the menu rather than only the
        /// changed one in e, because a rebuild needs the full set. A sender that is not a Menu is
        /// ignored.
        /// </summary>
        private static void OnCommandsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var menu = sender as Menu;
            if (menu == null) return;

            var mainMenuCommandsContainer = menu.GetValue(MainMenuCommandsContainerProperty) as IMainMenuCommandsContainer;
            var extensionCommandsOld = menu.GetValue(ExtensionCommandsOldProperty) as IEnumerable<IMainMenu>;
            var extensionCommands = menu.GetValue(ExtensionCommandsProperty) as IEnumerable<IMenu<MainViewContext>>;
            
            // With no container nothing happens, so plugin menus set before the container only
            // appear once it is assigned.
            if (mainMenuCommandsContainer != null)
                BuildMenu(menu, mainMenuCommandsContainer, extensionCommandsOld, extensionCommands);
        }

        private static void BuildMenu(Menu menu, IMainMenuCommandsContainer commandsContainer, IEnumerable<IMainMenu> extensionCommandsOld, IEnumerable<IMenu<MainViewContext>> extensionCommands)
        {
            // Clearing first keeps repeated rebuilds from stacking duplicate items.
            menu.Items.Clear();
            // One builder over menu.Items is shared by the director and every plugin, so all of
            // their items go into the same top-level collection.
            var builder = new ContextMenuBuilder(menu.Items);
            IContextMenuDirector director = new MainMenuDirector(commandsContainer);
            director.Construct(builder, menu);

            // построение меню плагинов (интерфейс IMenu)
            if (extensionCommands != null)
            {
                // A single context instance is shared by every IMenu plugin in this build.
                var context = new MainViewContext();
                // ToList takes a snapshot of the sequence before iterating. Each plugin's
                // PluginMenuBuilder is disposed as soon as that plugin's Build call returns.
                extensionCommands.ToList().ForEach(x =>
                {
                    using (var menuBuilder = new PluginMenuBuilder<MainViewContext>(builder, x, context))
                    {
                        x.Build(menuBuilder, context);
                    }
                });
            }

            // построение меню плагинов (интерфейс IMainMenu, для совместимости)
            if (extensionCommandsOld != null)
                extensionCommandsOld.ToList().ForEach(x =>
                {
                    // Older IMainMenu plugins each get a MenuHostItem over the same builder,
                    // disposed after BuildMenu returns. They are built after the IMenu plugins.
                    using (var menuHost = new MenuHostItem(builder, x))
                    {
                        x.BuildMenu(menuHost);
                    }
                });
        }
    }

    class MainMenuDirector : ContextMenuDirectorBase
    {
        private readonly IMainMenuCommandsContainer _commandsContainer;

        public MainMenuDirector(IMainMenuCommandsContainer commandsContainer)
        {
            // A null container fails here at construction rather than later, while items are being
            // added.
            if (commandsContainer == null) throw new System.ArgumentNullException("commandsContainer");
            _commandsContainer = commandsContainer;
        }

        /// <summary>
        /// Builds one top-level Service menu containing connection settings, an Options submenu,
        /// cache management, help, about and exit. Separators come before help and before exit.
        /// </summary>
        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // CreateSubMenu returns a builder for the item's children, which the following calls
            // fill.
            var menuService = contextMenu.AddItem("mniService")
                .WithHeader(Resources.MenuServiceHeader)
                .CreateSubMenu(null);

            // Connection settings and About both pass DialogShowMode.AlwaysShow as their command
            // parameter.
            menuService.AddItem("mniConnSettings")
                .WithCommand(_commandsContainer.ShowConnectionSettingsCommand)
                .WithCommandParameter(DialogShowMode.AlwaysShow);

            var menuOptions =
                menuService.AddItem("mniOptions")
                    .WithHeader(VisualElementsResources.SettingsCommandCaption)
                    .CreateSubMenu(null);

            // The Options submenu collects client options, common settings, extensions and
            // document templates.
            menuOptions.AddItem("mniClientOptions")
                .WithCommand(_commandsContainer.ShowClientOptionsDialogCommand);

            menuOptions.AddItem("mniCommonSettings")
                .WithCommand(_commandsContainer.ShowCommonSettingsDialogCommand).BindVisibleToEnabled();

            menuOptions.AddItem("mniExtensions")
                .WithCommand(_commandsContainer.ShowExtensionsExplorerCommand);

            menuOptions.AddItem("mniDocumentTemplatesManager")
                .WithCommand(_commandsContainer.ShowDocumentTemplatesManagerCommand);

            menuService.AddItem("mniCacheManagement")
                .WithCommand(_commandsContainer.ShowCacheManagementCommand);

            menuService.AddSeparator();

            menuService.AddItem("mniHelp")
                .WithCommand(_commandsContainer.ShowHelpCommand);

            menuService.AddItem("mniAbout")
                .WithCommand(_commandsContainer.ShowAboutDialogCommand)
                .WithCommandParameter(DialogShowMode.AlwaysShow);

            menuService.AddSeparator();

            menuService.AddItem("mniExit")
                .WithCommand(_commandsContainer.ExitCommand);
        }
    }
}
