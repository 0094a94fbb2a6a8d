/*
 * Holds a menu level as a list of items that can be appended, inserted by position or removed.
 * ToMenuData converts each item, and each item converts its own submenu in turn. Each
 * PilotStorageMenuItem owns one of these builders as its submenu, so builders and items nest into
 * a tree.
 */
using Welletec.Pilot.ClientCore.PilotStorage;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class PilotStorageMenuBuilder : IPilotStorageMenuBuilder
    {
        private readonly List<PilotStorageMenuItem> _items;

        public PilotStorageMenuBuilder(IEnumerable<PilotStorageMenuItem> items)
        {
            // The input is copied into a new list, so later changes don't affect the caller's
            // sequence.
            _items = items.ToList();
        }

        public PilotStorageMenuBuilder()
            : this(new PilotStorageMenuItem[0])
        {
        }

        public IEnumerable<IPilotStorageMenuItem> Items
        {
            get { return _items; }
        }

        public void AddSeparator(int index)
        {
            // A separator is an ordinary item with a fixed name and the Separator command id. The
            // index must lie between 0 and Count, or List.Insert throws
            // ArgumentOutOfRangeException.
            var separator = new PilotStorageMenuItem("miSeparator");
            separator.WithCommand(CommandIds.Separator);
            _items.Insert(index, separator);
        }

        public IPilotStorageMenuItem AddItem(string commandName)
        {
            var item = new PilotStorageMenuItem(commandName);
            _items.Add(item);
            return item;
        }

        public IPilotStorageMenuItem InsertItem(string commandName, int index)
        {
            var item = new PilotStorageMenuItem(commandName);
            _items.Insert(index, item);
            return item;
        }

        public void RemoveItemAt(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside the list.
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Returns the first matching item's own submenu builder; changes made through it reach the
        /// item. An unknown name yields an empty builder rather than null.
        /// </summary>
        public IPilotStorageMenuBuilder GetItem(string name)
        {
            var item = _items.FirstOrDefault(i => i.Name == name);
            if (item == null)
            {
                return new PilotStorageMenuBuilder(new PilotStorageMenuItem[0]);
            }

            return item.CreateSubmenu();
        }

        public MenuData ToMenuData()
        {
            var menuData = new MenuData();
            // Item order is kept, and nested submenus are converted recursively through
            // ToMenuItemData.
            menuData.Items.AddRange(_items.Select(x => x.ToMenuItemData()));
            return menuData;
        }
    }
}
