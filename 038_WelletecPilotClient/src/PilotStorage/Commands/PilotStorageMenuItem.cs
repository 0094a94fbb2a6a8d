/*
 * Models one menu entry with fluent setters, each returning the same instance for chaining. Each
 * item owns exactly one submenu builder, created along with it. CreateSubmenu returns that same
 * builder on every call. ToMenuItemData copies the header, command id, icon and enabled flag, then
 * converts the submenu recursively.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class PilotStorageMenuItem : IPilotStorageMenuItem
    {
        private readonly string _commandName;
        private string _header;
        private Guid _commandId;
        private byte[] _icon;
        /// <summary>
        /// Items start enabled unless WithIsEnabled(false) is called. The command id stays
        /// Guid.Empty until WithCommand sets it.
        /// </summary>
        private bool _isEnabled = true;

        private readonly PilotStorageMenuBuilder _submenuBuilder = new PilotStorageMenuBuilder();

        public PilotStorageMenuItem(string commandName)
        {
            _commandName = commandName;
        }

        public IEnumerable<IPilotStorageMenuItem> Subitems
        {
            get { return _submenuBuilder.Items; }
        }

        public string Name
        {
            get { return _commandName; }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }

        public IPilotStorageMenuItem WithHeader(string text)
        {
            _header = text;
            return this;
        }

        public IPilotStorageMenuItem WithCommand(Guid commandId)
        {
            _commandId = commandId;
            return this;
        }

        public IPilotStorageMenuItem WithIcon16X16(byte[] bytes)
        {
            _icon = bytes;
            return this;
        }

        public IPilotStorageMenuItem WithIsEnabled(bool value)
        {
            _isEnabled = value;
            return this;
        }

        /// <summary>
        /// Repeated calls return the same builder, so adding through it again extends the existing
        /// subitems rather than replacing them.
        /// </summary>
        public IPilotStorageMenuBuilder CreateSubmenu()
        {
            return _submenuBuilder;
        }

        public MenuItemData ToMenuItemData()
        {
            var item = new MenuItemData
            {
                Header = _header,
                CommandId = _commandId,
                Icon = _icon,
                IsEnabled = _isEnabled
            };
            // An item with no subitems gets an empty Subitems list. Nesting depth in the result
            // equals the depth of the builder tree.
            item.Subitems.AddRange(_submenuBuilder.ToMenuData().Items);
            return item;
        }
    }
}
