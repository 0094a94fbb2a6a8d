/*
 * Maps the plugin SDK's menu interfaces onto the storage view's context menu. There, a click runs
 * through a command registered by name with an extension command controller, not through a bound
 * delegate. Adding an item first unregisters any command already registered under that name. It
 * then registers a new ExtensionStorageCommand under a fresh Guid and attaches that id to the
 * item. The command calls OnMenuItemClick with the name and context, and it is given the supplied
 * dispatcher. Removing or replacing an item also unregisters its command, and checkable items and
 * ImageSource icons throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;

namespace Welletec.Pilot.PluginLoader.ClientHost.Menu
{
    /// <summary>
    /// Unlike the generic menu builder, this one keeps no list of children and has no Dispose.
    /// </summary>
    public class PluginStorageMenuBuilder : IMenuBuilder
    {
        private readonly IPilotStorageMenuBuilder _builder;
        private readonly IExtensionCommandController _commandsController;
        private readonly IMenu<StorageContext> _menu;
        private readonly StorageContext _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public PluginStorageMenuBuilder(IPilotStorageMenuBuilder builder,
                                        IExtensionCommandController commandsController,
                                        IMenu<StorageContext> menu,
                                        StorageContext context,
                                        IContextThreadDispatcher dispatcher)
        {
            _builder = builder;
            _commandsController = commandsController;
            _menu = menu;
            _context = context;
            _dispatcher = dispatcher;
        }

        public IEnumerable<string> ItemNames
        {
            // Names are projected into a new List, so the caller receives a snapshot.
            get { return _builder.Items.Select(i => i.Name).ToList(); }
        }

        public int Count
        {
            get { return ItemNames.Count(); }
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        public IMenuItemBuilder AddItem(string name, int index)
        {
            // The item's command is the Guid returned by GetCommand, which is already registered
            // with the controller when WithCommand attaches it.
            return new PluginStorageMenuItemBuilder(_builder.InsertItem(name, index)
                                                            .WithCommand(GetCommand(name)), _menu, _context, _commandsController, _dispatcher);
        }

        public ICheckableMenuItemBuilder AddCheckableItem(string name, int index)
        {
            // Always throws, so callers must use AddItem for this menu.
            throw new NotSupportedException("Checkable items not supported in pilot storage menu");
        }

        public IMenuItemBuilder ReplaceItem(string name)
        {
            // With items Open, Copy and Delete, ReplaceItem("Copy") removes index 1, and the new
            // item is inserted back at index 1.
            var index = GetIndexAndRemoveItem(name);
            var command = _commandsController.GetCommand(name);
            // The old command is dropped before AddItem registers a replacement under a new Guid.
            _commandsController.UnregisterCommand(command);
            return AddItem(name, index);
        }

        public void RemoveItem(string name)
        {
            // The command is unregistered by name on the controller, whether or not a matching
            // item was found in the menu.
            GetIndexAndRemoveItem(name);
            var command = _commandsController.GetCommand(name);
            _commandsController.UnregisterCommand(command);
        }

        public IMenuBuilder GetItem(string name)
        {
            // The submenu shares this builder's controller, menu, context and dispatcher, so its
            // commands go into the same registry.
            return new PluginStorageMenuBuilder(_builder.GetItem(name), _commandsController, _menu, _context, _dispatcher);
        }

        /// <summary>
        /// A missing name removes nothing; the index passed on is then the end of the menu.
        /// </summary>
        private int GetIndexAndRemoveItem(string name)
        {
            // Only the first item with that name is removed.
            var index = ItemNames.ToList().IndexOf(name);
            if (index < 0)
                return Count;
            _builder.RemoveItemAt(index);
            return index;
        }

        private Guid GetCommand(string commandName)
        {
            var command = _commandsController.GetCommand(commandName);

            if (command != null)
            {
                _commandsController.UnregisterCommand(command); // if we re-use id of command control doesn't refresh content
            }

            // A new id is made on every build, so adding an item again under the same name never
            // reuses the earlier id.
            var newId = Guid.NewGuid();

            // The click action captures the name and context, and the command is built with the
            // dispatcher given to this builder.
            command = new ExtensionStorageCommand(newId, commandName, () => { _menu.OnMenuItemClick(commandName, _context); }, _dispatcher);

            _commandsController.RegisterCommand(command);

            return newId;
        }
    }

    /// <summary>
    /// Wraps one storage menu item. Any submenu it creates shares the parent's controller, menu,
    /// context and dispatcher.
    /// </summary>
    public class PluginStorageMenuItemBuilder : IMenuItemBuilder
    {
        private readonly IPilotStorageMenuItem _builder;
        private readonly IMenu<StorageContext> _menu;
        private readonly StorageContext _context;
        private readonly IExtensionCommandController _commandsController;
        private readonly IContextThreadDispatcher _dispatcher;

        public PluginStorageMenuItemBuilder(IPilotStorageMenuItem builder,
                                            IMenu<StorageContext> menu,
                                            StorageContext context,
                                            IExtensionCommandController commandsController,
                                            IContextThreadDispatcher dispatcher)
        {
            _builder = builder;
            _menu = menu;
            _context = context;
            _commandsController = commandsController;
            _dispatcher = dispatcher;
        }

        public IMenuItemBuilder WithHeader(string header)
        {
            _builder.WithHeader(header);
            return this;
        }

        public IMenuItemBuilder WithIcon(byte[] icon)
        {
            // A null icon leaves the item as it was. Unlike the generic item builder, no
            // conversion to ImageSource happens here.
            if (icon == null)
                return this;

            _builder.WithIcon16X16(icon);

            return this;
        }

        public IMenuItemBuilder WithIcon(ImageSource icon)
        {
            throw new NotSupportedException("Use the WithIcon(byte[] svgIcon) overload instead");
        }

        public IMenuItemBuilder WithIsEnabled(bool value)
        {
            _builder.WithIsEnabled(value);
            return this;
        }

        public IMenuBuilder WithSubmenu()
        {
            return new PluginStorageMenuBuilder(_builder.CreateSubmenu(), _commandsController, _menu, _context, _dispatcher);
        }
    }
}
