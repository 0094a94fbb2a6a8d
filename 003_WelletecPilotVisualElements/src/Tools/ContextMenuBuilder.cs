/*
 * Fills a caller-supplied item list with WPF menu items and separators, and returns a builder
 * specific to each new item's type so the caller can configure it. Every Add and Insert method
 * goes through the private Add helper, which names the item and inserts it at a given position.
 * The Add methods pass the current count to append at the end. Lookups by name search only this
 * list's direct MenuItem entries. GetItem wraps a found item's own Items in a new builder to reach
 * its submenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Builds menu items into an item list (a ContextMenu's or a MenuItem's Items).
    /// </summary>
    public class ContextMenuBuilder : IContextMenuBuilder
    {
        /// <summary>
        /// Changes are made to this list in place, so whatever owns it sees each item as soon as it
        /// is added or removed.
        /// </summary>
        private readonly IList _items;

        public ContextMenuBuilder(IList items)
        {
            _items = items;
        }

        public int Count => _items.Count;

        public void AddSeparator()
        {
            _items.Add(new Separator());
        }

        public void AddSeparator(int index)
        {
            _items.Insert(index, new Separator());
        }

        public IMenuItemBuilder AddItem(string name)
        {
            return new MenuItemBuilder(Add(new MenuItem(), name, _items.Count));
        }

        public ICheckableMenuItemBuilder AddCheckableItem(string name)
        {
            return new CheckableMenuItemBuilder(Add(new MenuItem(), name, _items.Count));
        }

        public ICompareToggleMenuItemBuilder AddCompareToggleItem(string name)
        {
            return new CompareToggleMenuItemBuilder(Add(new CompareModeMenuItem(), name, _items.Count));
        }

        /// <summary>
        /// The "more" item keeps the menu open when clicked, so what it shows can be picked next.
        /// </summary>
        public IMenuItemBuilder AddMoreItem(string name)
        {
            var item = Add(new MenuItem(), name, _items.Count);
            item.StaysOpenOnClick = true;
            return new MenuItemBuilder(item);
        }

        public IVersionableMenuItemBuilder AddVersionableItem(string name)
        {
            return new VersionableMenuItemBuilder(Add(new VersionableMenuItem(), name, _items.Count));
        }

        public IMenuItemBuilder InsertItem(string name, int index)
        {
            return new MenuItemBuilder(Add(new MenuItem(), name, index));
        }

        public ICheckableMenuItemBuilder InsertCheckableItem(string name, int index)
        {
            return new CheckableMenuItemBuilder(Add(new MenuItem(), name, index));
        }

        public IEnumerable<string> GetItemNames(string name = null)
        {
            // A null name reads the top level. Otherwise it reads the named item's submenu, and an
            // unknown name returns an empty sequence.
            var items = name == null ? _items : Find(name)?.Items;
            if (items == null)
            {
                return Enumerable.Empty<string>();
            }
            // Separators and other non-MenuItem entries are skipped, and ToList returns a snapshot
            // that later edits do not change.
            return items.OfType<MenuItem>().Select(x => x.Name).ToList();
        }

        public IContextMenuBuilder GetItem(string name)
        {
            var item = Find(name);
            // The new builder writes into the found item's Items, so calls on it fill that
            // submenu.
            return item == null ? null : new ContextMenuBuilder(item.Items);
        }

        public IMenuItemBuilder GetItemBuilder(string name)
        {
            var item = Find(name);
            return item == null ? null : new MenuItemBuilder(item);
        }

        public bool IsEmpty()
        {
            // Only MenuItems count, so a list holding just separators is empty even though Count
            // is above zero.
            return !_items.OfType<MenuItem>().Any();
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveItemAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Sets Name before inserting. The index must lie between zero and Count inclusive, or
        /// Insert throws.
        /// </summary>
        private T Add<T>(T item, string name, int index) where T : MenuItem
        {
            item.Name = name;
            _items.Insert(index, item);
            return item;
        }

        private MenuItem Find(string name)
        {
            // With duplicate names, the first match in list order wins.
            return _items.OfType<MenuItem>().FirstOrDefault(x => x.Name == name);
        }
    }
}
