/*
 * Wraps a toolbar menu button for plugins and keeps its own submenu. A private builder over a new
 * list holds the theme entries, and _items holds the matching plugin wrappers at the same
 * positions. The constructor copies the menu's existing entries into both lists, creating nested
 * PluginToolbarMenuItem wrappers for submenus. When the submenu is requested, the item runs its
 * command, copies its GUID-named entries into the request's builder, and then rebuilds both lists
 * from what that builder holds, reusing wrappers whose id matches. The add and remove methods
 * change both lists directly on the calling thread, with no dispatcher call and no lock.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.Toolbar;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.Theme.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using IToolbarItem = Welletec.Pilot.Bim.SDK.ModelTab.Toolbar.IToolbarItem;
using IToolbarButtonItem = Welletec.Pilot.Bim.SDK.ModelTab.Toolbar.IToolbarButtonItem;
using ThemeToolbarItem = Welletec.Pilot.Theme.Controls.IToolbarItem;

namespace Welletec.Pilot.BimViewer.SDK.Toolbar
{
    public class PluginToolbarMenuItem : PluginToolbarButtonItem, IToolbarMenuItem
    {
        private readonly IToolbarBuilder _toolbarBuilder;
        private readonly List<IToolbarItem> _items = new List<IToolbarItem>();
        private readonly IContextThreadDispatcher _dispatcher;

        public PluginToolbarMenuItem(string id, IToolbarMenuButtonItemBuilder itemBuilder, IContextThreadDispatcher dispatcher)
            : base(id, itemBuilder, dispatcher)
        {
            // A private builder over a new ArrayList, not the menu's own collection, so added
            // entries stay here until a submenu request copies them out.
            _toolbarBuilder = new ToolbarBuilder(new System.Collections.ArrayList());
            _dispatcher = dispatcher;

            InitExistingItems(itemBuilder);

            // The handler is attached only after both lists are filled, so a request always finds
            // them initialised.
            itemBuilder.SubmenuRequested += OnSubmenuRequested;
        }

        private void InitExistingItems(IToolbarMenuButtonItemBuilder itemBuilder)
        {
            // The cast requires itemBuilder to be a ToolbarMenuButtonItem and throws
            // InvalidCastException otherwise. OfType drops menu entries that are not theme toolbar
            // items.
            var items = ((ToolbarMenuButtonItem)itemBuilder).Menu.OfType<ThemeToolbarItem>().ToList();
            for (int index = 0; index < items.Count; index++)
            {
                var item = items[index];
                switch (item)
                {
                    case ToolbarSeparator separator:
                        // The private builder receives the existing theme entry object itself,
                        // while _items receives a new wrapper that carries the entry's name as its
                        // id.
                        _toolbarBuilder.Insert(index, separator);
                        _items.Add(new PluginToolbarSeparator(separator.Name));
                        break;
                    case ToolbarMenuButtonItem menu:
                        var toolbarMenuItem = new PluginToolbarMenuItem(item.Name, menu, _dispatcher);
                        _toolbarBuilder.Insert(index, menu);
                        _items.Add(toolbarMenuItem);
                        break;
                    case ToolbarToggleButtonItem toggle:
                        var toolbarToggleItem = new PluginToolbarToggleItem(item.Name, toggle, _dispatcher);
                        _toolbarBuilder.Insert(index, toggle);
                        _items.Add(toolbarToggleItem);
                        break;
                    case ToolbarButtonItem button:
                        var toolbarButtonItem = new PluginToolbarButtonItem(item.Name, button, _dispatcher);
                        _toolbarBuilder.Insert(index, button);
                        _items.Add(toolbarButtonItem);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds both lists from the requested builder. For example, if it holds [A, X, B], A
        /// matches a previous wrapper by id and is reused, X has a type CreatePluginItem does not
        /// know and is skipped, and B gets a new wrapper. The result is [A, B] at positions 0 and
        /// 1. Using position instead of index keeps the two lists compact and aligned.
        /// </summary>
        private void InvalidateItems(IToolbarBuilder builder)
        {
            _toolbarBuilder.Clear();
            var previous = _items.ToList();
            _items.Clear();
            var items = builder.Items.ToList();
            var position = 0;
            for (int index = 0; index < items.Count; index++)
            {
                // Wrappers are matched by comparing their Id with the entry's Name. Because added
                // items use one GUID for both, plugins keep holding live wrappers across rebuilds.
                var pluginItem = previous.FirstOrDefault(x => x.Id == items[index].Name) ?? CreatePluginItem(items[index]);
                if (pluginItem == null)
                {
                    continue;
                }
                _toolbarBuilder.Insert(position, items[index]);
                _items.Insert(position, pluginItem);
                position++;
            }
        }

        /// <summary>
        /// Returns null for anything that is not one of the four known theme item types; the caller
        /// then skips that entry.
        /// </summary>
        private IToolbarItem CreatePluginItem(object entry)
        {
            var item = entry as ThemeToolbarItem;
            switch (item)
            {
                case ToolbarSeparator separator:
                    return new PluginToolbarSeparator(separator.Name);
                case ToolbarMenuButtonItem menu:
                    return new PluginToolbarMenuItem(item.Name, menu, _dispatcher);
                case ToolbarToggleButtonItem toggle:
                    return new PluginToolbarToggleItem(item.Name, toggle, _dispatcher);
                case ToolbarButtonItem button:
                    return new PluginToolbarButtonItem(item.Name, button, _dispatcher);
                default:
                    return null;
            }
        }

        private void OnSubmenuRequested(object sender, SubmenuRequestedEventArgs e)
        {
            // Command runs first, so any items added while it runs are included in the copy. Each
            // wrapper whose id parses as a GUID has its matching entry from the private builder
            // inserted into e.Builder at the wrapper's own index. First throws if no entry has
            // that name.
            _dispatcher.Invoke(() =>
            {
                Command?.Execute();
                foreach (var item in _items.Where(b => Guid.TryParse(b.Id, out Guid _)).ToList())
                {
                    e.Builder.Insert(_items.IndexOf(item), _toolbarBuilder.Items.First(x => x.Name == item.Id));
                }
            });
            // Runs after the dispatcher call, so the rebuild reads e.Builder once the copied
            // entries are in it.
            InvalidateItems(e.Builder);
        }

        public void AddSeparator(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            var id = Guid.NewGuid().ToString();
            var toolbarSeparator = new ToolbarSeparator(id);
            // The builder entry and the wrapper are inserted at the same index so later removals
            // by index hit both.
            _toolbarBuilder.Insert(index, toolbarSeparator);
            var eventSeparator = new PluginToolbarSeparator(id);
            _items.Insert(index, eventSeparator);
        }

        public IToolbarButtonItem AddToolbarButtonItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            var id = Guid.NewGuid().ToString();
            // The builder extension is given the new id and index, and the item builder it returns
            // is what the wrapper controls.
            var toolbarButtonItemBuilder = _toolbarBuilder.AddButtonItem(id, index);
            var toolbarButtonItem = new PluginToolbarButtonItem(id, toolbarButtonItemBuilder, _dispatcher);
            _items.Insert(index, toolbarButtonItem);
            return toolbarButtonItem;
        }

        public IToolbarToggleItem AddToolbarToggleItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            var id = Guid.NewGuid().ToString();
            var toolbarToggleItemBuilder = _toolbarBuilder.AddToggleItem(id, index);
            var toolbarToggleItem = new PluginToolbarToggleItem(id, toolbarToggleItemBuilder, _dispatcher);
            _items.Insert(index, toolbarToggleItem);
            return toolbarToggleItem;
        }

        public IToolbarMenuItem AddToolbarMenuItem(int index)
        {
            if (!ToolbarBuilderExtensions.IsCorrectIndex(index))
            {
                throw new IndexOutOfRangeException();
            }
            var id = Guid.NewGuid().ToString();
            var toolbarMenuItemBuilder = _toolbarBuilder.AddMenuItem(id, index);
            var toolbarMenuItem = new PluginToolbarMenuItem(id, toolbarMenuItemBuilder, _dispatcher);
            _items.Insert(index, toolbarMenuItem);
            return toolbarMenuItem;
        }

        /// <summary>
        /// Returns the live list, not a snapshot.
        /// </summary>
        public IEnumerable<IToolbarItem> GetItems()
        {
            return _items;
        }

        /// <summary>
        /// There is no IsCorrectIndex check here; the index must be valid in both lists.
        /// </summary>
        public void RemoveToolbarItem(int index)
        {
            _toolbarBuilder.RemoveItemAt(index);
            _items.RemoveAt(index);
        }
    }
}
