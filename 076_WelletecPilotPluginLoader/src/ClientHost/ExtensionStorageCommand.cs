/*
 * Presents a plugin's context-menu item as a storage command with a fixed caption and icon. It
 * reports itself enabled and visible for any paths or objects. Either Invoke overload hands a
 * click for the stored command name to the base context menu through the dispatcher and returns
 * null, without using the paths, objects or extra arguments.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using Common;
    using ProjectionsRepository;
    using SDK;
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.VirtualFileSystem;
    using Welletec.Pilot.VirtualFileSystem.Commands;

    internal class ExtensionStorageCommand : IPilotStorageCommand
    {
        private readonly Guid _commandId;
        private readonly IBaseContextMenu _baseContextMenu;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly string _commandName;
        private readonly string _displayName;
        private readonly byte[] _icon;

        public ExtensionStorageCommand(Guid commandId, string commandName, string displayName, byte[] icon, IBaseContextMenu baseContextMenu, IContextThreadDispatcher dispatcher)
        {
            _commandId = commandId;
            _commandName = commandName;
            _displayName = displayName;
            _icon = icon;
            _baseContextMenu = baseContextMenu;
            _dispatcher = dispatcher;
        }

        public Guid CommandId => _commandId;
        public string CommandName => _commandName;

        /// <summary>
        /// The same icon array is returned whatever the paths, so a caller that modifies it changes
        /// the icon for every later call.
        /// </summary>
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return _icon;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _displayName;
        }

        /// <summary>
        /// All four enabled and visible checks return true without looking at their input, even
        /// when it is empty or null.
        /// </summary>
        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The click is passed to the dispatcher's BeginInvoke instead of being made here, and
            // only _commandName reaches the menu, so the menu cannot tell which paths were
            // selected.
            _dispatcher.BeginInvoke(new Action(() => _baseContextMenu.OnMenuItemClick(_commandName)));
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // Dispatches the same way as the path overload; the objects are ignored too.
            _dispatcher.BeginInvoke(new Action(() => _baseContextMenu.OnMenuItemClick(_commandName)));
            return null;
        }
    }
}
