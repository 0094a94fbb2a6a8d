/*
 * Lets plugins add entries to a storage context menu through a menu builder. Each item or sub-item
 * is tied to an extension command looked up by the item's name. If no command exists for that
 * name, one is created and registered with the command controller, so items sharing a name share
 * one command id. The base context menu and dispatcher are only passed on to the commands it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class StorageMenuHost : IMenuHost, IDisposable
    {
        private readonly IPilotStorageMenuBuilder _builder;
        private readonly IExtensionCommandController _commandsController;
        private readonly IBaseContextMenu _baseContextMenu;
        private readonly IContextThreadDispatcher _dispatcher;

        public StorageMenuHost(IPilotStorageMenuBuilder builder, IExtensionCommandController commandsController, IBaseContextMenu baseContextMenu, IContextThreadDispatcher dispatcher)
        {
            _builder = builder;
            _commandsController = commandsController;
            _baseContextMenu = baseContextMenu;
            _dispatcher = dispatcher;
        }

        public IEnumerable<string> GetItems(string parentName = null)
        {
            // Lists only top-level item names, and parentName is not used. ToList returns a
            // snapshot rather than a live view.
            return _builder.Items.Select(i => i.Name).ToList();
        }

        public void AddItem(string name, string displayName, byte[] icon, int index)
        {
            AddItem(name, displayName, icon, index, true);
        }

        public void AddItem(string name, string displayName, byte[] icon, int index, bool isEnabled)
        {
            // Because of argument evaluation order, InsertItem and WithHeader run before
            // GetCommand looks up or registers a command.
            _builder.InsertItem(name, index)
                .WithHeader(displayName)
                .WithCommand(GetCommand(name, displayName, icon))
                .WithIcon16X16(icon)
                .WithIsEnabled(isEnabled);
        }

        public void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index)
        {
            AddSubItem(parentName, name, displayName, icon, index, true);
        }

        public void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index, bool isEnabled)
        {
            // Matches the first top-level item whose Name equals parentName exactly.
            var parent = _builder.Items.FirstOrDefault(i => i.Name == parentName);

            // If no parent matches, the null-conditional skips the whole chain. No sub-item is
            // added, GetCommand is never called, no command is registered and no error is raised.
            parent?.CreateSubmenu()
                .InsertItem(name, index)
                .WithHeader(displayName)
                .WithCommand(GetCommand(name, displayName, icon))
                .WithIcon16X16(icon)
                .WithIsEnabled(isEnabled);
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        private Guid GetCommand(string commandName, string displayName, byte[] icon)
        {
            // An existing command is reused as it is, so a display name or icon given in a later
            // call with the same name does not reach it.
            var command = _commandsController.GetCommand(commandName);
            if (command != null)
                return command.CommandId;

            var commandId = Guid.NewGuid();
            command = new ExtensionStorageCommand(commandId, commandName, displayName, icon, _baseContextMenu, _dispatcher);
            _commandsController.RegisterCommand(command);
            return commandId;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Holds no resources of its own, and the injected builder, controller and menu are not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
