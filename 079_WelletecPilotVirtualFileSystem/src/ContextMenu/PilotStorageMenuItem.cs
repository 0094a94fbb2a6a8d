/*
 * Holds one menu entry's header, command id, icon, enabled flag and submenu, and turns them into
 * MenuItemData. The With methods return the same instance so calls can be chained. The submenu
 * builder exists from construction, so every item converts its possibly empty submenu recursively.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
{
    internal class PilotStorageMenuItem : IPilotStorageMenuItem
    {
        readonly string _commandName;
        string _header;
        Guid _commandId;
        byte[] _icon;
        /// <summary>
        /// Items start enabled; only WithIsEnabled(false) greys them out.
        /// </summary>
        bool _isEnabled = true;
        /// <summary>
        /// CreateSubmenu hands back this same builder on every call, so repeated calls add to one
        /// shared submenu.
        /// </summary>
        readonly PilotStorageMenuBuilder _submenuBuilder = new PilotStorageMenuBuilder();

        public PilotStorageMenuItem(string commandName)
        {
            _commandName = commandName;
        }

        #region IPilotStorageMenuItem Members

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
            // Stays Guid.Empty until WithCommand is called.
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

        public IPilotStorageMenuBuilder CreateSubmenu()
        {
            return _submenuBuilder;
        }

        public MenuItemData ToMenuItemData()
        {
            var result = new MenuItemData { Header = _header, CommandId = _commandId, Icon = _icon, IsEnabled = _isEnabled };
            // Recursion happens here: each subitem converts its own submenu, down to any depth.
            result.Subitems.AddRange(_submenuBuilder.ToMenuData().Items);
            return result;
        }

        #endregion
    }
}
