/*
 * Builds a context menu as an ordered list of items, each of which owns a nested builder for its
 * submenu. Items can be appended, inserted or removed by position, and a separator is an ordinary
 * item carrying the separator command id. GetItem reaches into an item's submenu builder, so menus
 * of any depth are built through the same methods. ToMenuData converts the list in order, and each
 * item converts its own submenu in turn.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
{
    internal class PilotStorageMenuBuilder : IPilotStorageMenuBuilder
    {
        readonly List<PilotStorageMenuItem> _items;

        public PilotStorageMenuBuilder(IEnumerable<PilotStorageMenuItem> items)
        {
            // ToList makes a new list, so later inserts and removals never change the caller's
            // sequence.
            _items = items.ToList();
        }

        public PilotStorageMenuBuilder()
            : this(new PilotStorageMenuItem[]{})
        {
        }

        public IEnumerable<IPilotStorageMenuItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// The index follows List.Insert rules: 0 puts the separator first, Count appends it, and
        /// anything outside that range throws.
        /// </summary>
        public void AddSeparator(int index)
        {
            var separator = new PilotStorageMenuItem("miSeparator");
            separator.WithCommand(Commands.CommandIds.Separator);
            _items.Insert(index, separator);
        }

        public IPilotStorageMenuItem AddItem(string commandName)
        {
            var menuItem = new PilotStorageMenuItem(commandName);
            _items.Add(menuItem);
            return menuItem;
        }

        public IPilotStorageMenuItem InsertItem(string commandName, int index)
        {
            var menuItem = new PilotStorageMenuItem(commandName);
            _items.Insert(index, menuItem);
            return menuItem;
        }

        public void RemoveItemAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Returns the named item's own submenu builder, so items added to it reach that item's
        /// submenu. An unknown name gives an empty builder instead of null.
        /// </summary>
        public IPilotStorageMenuBuilder GetItem(string name)
        {
            // If several items share a name, only the first one's submenu is returned.
            var item = _items.FirstOrDefault(i => i.Name == name);
            // The empty builder for an unknown name is attached to no item, so anything added to
            // it never reaches the menu data.
            return item == null
                       ? new PilotStorageMenuBuilder(new PilotStorageMenuItem[] {})
                       : item.CreateSubmenu();
        }
        

        public MenuData ToMenuData()
        {
            var result = new MenuData();
            // Item order in the result matches list order, including any separators inserted by
            // index.
            result.Items.AddRange(_items.Select(x => x.ToMenuItemData()));
            return result;
        }
    }
}
