/*
 * Exposes the viewer's toolbar builder to plugins as a list of plugin wrappers kept at the same
 * positions as the builder's entries. On construction it wraps the builder's existing separators,
 * menu buttons, toggle buttons and plain buttons. Each later insert or removal changes the builder
 * and the list together, inside one dispatcher call and under _itemsLocker. Insert positions are
 * first checked with ToolbarBuilderExtensions.IsCorrectIndex, and a rejected index throws
 * IndexOutOfRangeException before anything changes.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.Theme.Controls;
using System;
using System.Collections.Generic;
using IToolbarItem = Welletec.Pilot.Bim.SDK.ModelTab.Toolbar.IToolbarItem;
using IToolbarButtonItem = Welletec.Pilot.Bim.SDK.ModelTab.Toolbar.IToolbarButtonItem;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarManager : IToolbarManager, IDisposable
    {
        private readonly IToolbarBuilder _toolbarBuilder;
        private readonly List<IToolbarItem> _items = new List<IToolbarItem>();
        /// <summary>
        /// Guards _items, which is read by GetItems and changed from inside dispatcher calls.
        /// </summary>
        private readonly object _itemsLocker = new object();
        private readonly IContextThreadDispatcher _dispatcher;

        public PluginToolbarManager(IToolbarBuilder toolbarBuilder, IContextThreadDispatcher dispatcher)
        {
            _toolbarBuilder = toolbarBuilder;
            _dispatcher = dispatcher;
            InitExistingItems();
        }

        private void InitExistingItems()
        {
            // Builder entries that match none of the four cases get no wrapper, so _items can hold
            // fewer entries than the builder.
            foreach (var item in _toolbarBuilder.Items)
            {
                switch (item)
                {
                    case ToolbarSeparator separator:
                        lock (_itemsLocker)
                            _items.Add(new PluginToolbarSeparator(separator.Name));
                        break;
                    case ToolbarMenuButtonItem menu:
                        var toolbarMenuItem = new PluginToolbarMenuItem(item.Name, menu, _dispatcher);
                        lock (_itemsLocker)
                            _items.Add(toolbarMenuItem);
                        break;
                    case ToolbarToggleButtonItem toggle:
                        var toolbarToggleItem = new PluginToolbarToggleItem(item.Name, toggle, _dispatcher);
                        lock (_itemsLocker)
                            _items.Add(toolbarToggleItem);
                        break;
                    case ToolbarButtonItem button:
                        var toolbarButtonItem = new PluginToolbarButtonItem(item.Name, button, _dispatcher);
                        lock (_itemsLocker)
                            _items.Add(toolbarButtonItem);
                        break;
                }
            }
        }

        public IEnumerable<IToolbarItem> GetItems()
        {
            lock (_itemsLocker)
            {
                // The internal list itself is returned, not a copy, so callers see later inserts
                // and removals.
                return _items;
            }
        }

        public void AddSeparator(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            // A fresh GUID string is used both as the builder entry's name and as the wrapper's
            // id, and this is what ties the two together. PluginToolbarMenuItem relies on that
            // GUID form to find plugin-added entries.
            string id = Guid.NewGuid().ToString();
            var separator = new ToolbarSeparator(id);

            // The builder change and the list change run together on the dispatcher thread under
            // the lock, so both lists change together.
            _dispatcher.Invoke(() =>
            {
                lock (_itemsLocker)
                {
                    _toolbarBuilder.Insert(index, separator);
                    _items.Insert(index, new PluginToolbarSeparator(id));
                }
            });
        }

        public IToolbarButtonItem AddToolbarButtonItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            string id = Guid.NewGuid().ToString();
            var toolbarButtonItem = new ToolbarButtonItem(id);
            // The wrapper is built before the dispatcher call so it can be handed back to the
            // caller, who configures the button through it.
            var item = new PluginToolbarButtonItem(id, toolbarButtonItem, _dispatcher);
            _dispatcher.Invoke(() =>
            {
                lock (_itemsLocker)
                {
                    _toolbarBuilder.Insert(index, toolbarButtonItem);
                    _items.Insert(index, item);
                }
            });
            return item;
        }

        public IToolbarToggleItem AddToolbarToggleItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            string id = Guid.NewGuid().ToString();
            var toolbarToggleItem = new ToolbarToggleButtonItem(id);
            var item = new PluginToolbarToggleItem(id, toolbarToggleItem, _dispatcher);
            _dispatcher.Invoke(() =>
            {
                lock (_itemsLocker)
                {
                    _toolbarBuilder.Insert(index, toolbarToggleItem);
                    _items.Insert(index, item);
                }
            });
            return item;
        }

        public IToolbarMenuItem AddToolbarMenuItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            string id = Guid.NewGuid().ToString();
            var toolbarMenuItem = new ToolbarMenuButtonItem(id);
            var item = new PluginToolbarMenuItem(id, toolbarMenuItem, _dispatcher);
            _dispatcher.Invoke(() =>
            {
                lock (_itemsLocker)
                {
                    _toolbarBuilder.Insert(index, toolbarMenuItem);
                    _items.Insert(index, item);
                }
            });
            return item;
        }

        /// <summary>
        /// Unlike the add methods, this does not check the index with IsCorrectIndex. It removes
        /// the entry at the same position from both the builder and the list, so the two must still
        /// line up.
        /// </summary>
        public void RemoveToolbarItem(int index)
        {
            _dispatcher.Invoke(() =>
            {
                lock (_itemsLocker)
                {
                    _toolbarBuilder.RemoveItemAt(index);
                    _items.RemoveAt(index);
                }
            });
        }

        /// <summary>
        /// Only the wrapper list is cleared; the entries already inserted into the toolbar builder
        /// stay in place.
        /// </summary>
        public void Dispose()
        {
            _items.Clear();
        }
    }
}
