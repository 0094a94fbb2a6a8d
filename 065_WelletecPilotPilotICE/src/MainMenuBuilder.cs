/*
 * Adds two attached properties, a main-menu commands container and a set of extension menus, and
 * sends changes to either one to a single callback. That callback rebuilds a WPF Menu from
 * scratch. The rebuild runs only when the target is a Menu and a container is set. It clears the
 * items, has MainMenuDirector add the built-in entries through a ContextMenuBuilder over the
 * menu's item collection, then lets each extension add its own items through a MenuHostItem
 * wrapping the same builder. Every change to either property repeats the whole rebuild.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.ObjectBuilder2;

namespace Welletec.Pilot.PilotICE
{
    /// <summary>
    /// Агрегация свойств компонентов меню для построения контекстного меню
    /// </summary>
    internal class MainMenuBuilder
    {
        /// <summary>
        /// This property and ExtensionCommandsProperty share OnCommandsChanged, so a change to
        /// either one triggers the same rebuild.
        /// </summary>
        public static readonly DependencyProperty MainMenuCommandsContainerProperty =
            DependencyProperty.RegisterAttached("MainMenuCommandsContainer", typeof(IMainMenuCommandsContainer), typeof(MainMenuBuilder), new PropertyMetadata(null, OnCommandsChanged));
        public static void SetMainMenuCommandsContainer(DependencyObject element, IMainMenuCommandsContainer value)
        {
            element.SetValue(MainMenuCommandsContainerProperty, value);
        }

        public static IMainMenuCommandsContainer GetMainMenuCommandsContainer(DependencyObject element)
        {
            return (IMainMenuCommandsContainer)element.GetValue(MainMenuCommandsContainerProperty);
        }

        public static readonly DependencyProperty ExtensionCommandsProperty =
            DependencyProperty.RegisterAttached("ExtensionCommands", typeof(IEnumerable<IMainMenu>), typeof(MainMenuBuilder), new PropertyMetadata(null, OnCommandsChanged));
        public static void SetExtensionCommands(DependencyObject element, IEnumerable<IMainMenu> value)
        {
            element.SetValue(ExtensionCommandsProperty, value);
        }

        public static IEnumerable<IMainMenu> GetExtensionCommands(DependencyObject element)
        {
            return (IEnumerable<IMainMenu>)element.GetValue(ExtensionCommandsProperty);
        }

        private static void OnCommandsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var menu = sender as Menu;
            // On elements that are not a Menu, the values are still stored but nothing is built.
            if (menu == null) return;

            // Both values are read fresh from the menu rather than from e, so the build always
            // uses the current pair. Extensions set before the container is set wait until the
            // container arrives.
            var commandsContainer = menu.GetValue(MainMenuCommandsContainerProperty) as IMainMenuCommandsContainer;
            var extensions = menu.GetValue(ExtensionCommandsProperty) as IEnumerable<IMainMenu>;
            if (commandsContainer != null)
                BuildMenu(menu, commandsContainer, extensions);
        }

        private static void BuildMenu(Menu menu, IMainMenuCommandsContainer commandsContainer, IEnumerable<IMainMenu> extensionCommands)
        {
            // Clearing first keeps repeated rebuilds from piling duplicate items onto the menu.
            menu.Items.Clear();
            var builder = new ContextMenuBuilder(menu.Items);
            IContextMenuDirector contextMenuDirector = new MainMenuDirector(commandsContainer);
            contextMenuDirector.Construct(builder, menu);
            // Extensions run only after the director has filled in the built-in entries, and a
            // null set of extensions simply skips this step.
            if (extensionCommands != null)
                extensionCommands.ForEach(x =>
                {
                    x.BuildMenu(new MenuHostItem(builder, x));
                });
        }
    }
}
