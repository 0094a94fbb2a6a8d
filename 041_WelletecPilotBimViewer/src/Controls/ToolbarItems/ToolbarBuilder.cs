/*
 * Builds toolbar content directly in a list that the caller owns. The Add methods create buttons,
 * toggle buttons, menu buttons or separators and insert them at a given index. The Get methods
 * find items by name, and Count and Items read the same list. The index check rejects only
 * negative values; inserting past the end is left to the list itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    /// <summary>
    /// Event data that passes an IToolbarBuilder to its handlers.
    /// </summary>
    public class SubmenuRequestedEventArgs : EventArgs
    {
        public IToolbarBuilder Builder { get; }

        public SubmenuRequestedEventArgs(IToolbarBuilder builder) { Builder = builder; }
    }

    public class ToolbarBuilder : IToolbarBuilder
    {
        private readonly IList _items;

        /// <summary>
        /// The builder keeps the caller's list rather than a copy, so every change made here
        /// appears in that list at once.
        /// </summary>
        public ToolbarBuilder(IList items)
        {
            _items = items;
        }

        public void AddSeparator(int index)
        {
            // A separator is inserted only when the list already has items; on an empty list the
            // call does nothing.
            if (_items.Count <= 0)
                return;

            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
                return;

            _items.Insert(index, new ToolbarSeparator());
        }

        public IToolbarButtonItemBuilder AddButtonItem(string name, int index)
        {
            var button = new ToolbarButtonItem(name);

            // With a negative index, the new button is left out of the list but still returned, so
            // chained settings go to an item that is not in the list.
            if (ToolbarBuilderExtensions.IsCorrectIndex(index))
                _items.Insert(index, button);

            return button;
        }

        public IToolbarToggleButtonItemBuilder AddToggleItem(string name, int index)
        {
            var item = new ToolbarToggleButtonItem(name);

            if (ToolbarBuilderExtensions.IsCorrectIndex(index))
                _items.Insert(index, item);

            return item;
        }

        public IToolbarMenuButtonItemBuilder AddMenuItem(string name, int index)
        {
            var item = new ToolbarMenuButtonItem(name);

            if (ToolbarBuilderExtensions.IsCorrectIndex(index))
                _items.Insert(index, item);

            return item;
        }

        public int Count => _items.Count;

        /// <summary>
        /// The cast happens lazily during enumeration, so an element that is not an IToolbarItem
        /// throws only when it is reached.
        /// </summary>
        public IEnumerable<IToolbarItem> Items => _items.Cast<IToolbarItem>();

        public IToolbarButtonItemBuilder GetButtonItem(string name)
        {
            // Returns the first match by Name. Menu items derive from ToolbarButtonItem, as the
            // call in GetMenuItem shows, so OfType here also finds them.
            var button = _items.OfType<ToolbarButtonItem>().FirstOrDefault(i => i.Name == name);
            return button != null ? GetToolbarItemBuilder<IToolbarButtonItemBuilder>(button) : null;
        }

        public IToolbarMenuButtonItemBuilder GetMenuItem(string name)
        {
            var menuItem = _items.OfType<ToolbarMenuButtonItem>().FirstOrDefault(i => i.Name == name);
            return menuItem != null ? GetToolbarItemBuilder<IToolbarMenuButtonItemBuilder>(menuItem) : null;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveItemAt(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
                return;

            // Negative indexes are ignored; an index past the end is left to the list to reject.
            _items.RemoveAt(index);
        }

        public void Insert(int index, IToolbarItem item)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
                return;

            _items.Insert(index, item);
        }

        /// <summary>
        /// Copies a non-empty Caption and a non-null Icon from the item's DelegateCommand into the
        /// item's header and icon. An item without such a command is returned unchanged. The cast
        /// to T gives null when the item does not implement T.
        /// </summary>
        private static T GetToolbarItemBuilder<T>(ToolbarButtonItem item) where T : class
        {
            var clickCommand = item.Command as DelegateCommand;
            if (clickCommand == null)
                return item as T;

            if (!string.IsNullOrEmpty(clickCommand.Caption))
                item.WithHeader(clickCommand.Caption);


            if (clickCommand.Icon != null)
                item.WithIcon(clickCommand.Icon);

            return item as T;
        }
    }
}
