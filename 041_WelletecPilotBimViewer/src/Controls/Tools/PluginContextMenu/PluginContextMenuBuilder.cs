/*
 * Adapts the viewer's context menu builder to the plugin SDK's menu builder interface. Build takes
 * the first selected object of the context type, then hands each add-on menu of that type a new
 * adapter over the same viewer builder. Items added through AddItem, AddCheckableItem or
 * ReplaceItem get a fresh command that calls the owning menu's OnMenuItemClick with the item's
 * name and the context. GetItem wraps a submenu the same way, so its items report to the same
 * add-on.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Prism.Commands;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.BimViewer.Controls.Tools.PluginContextMenu
{
    /// <summary>
    /// Adapts the viewer's context menu builder to the plugin SDK menu builder: each item an add-on
    /// adds reports its click to the add-on's menu with this builder's context.
    /// </summary>
    public class PluginContextMenuBuilder<TMenuContext> : IMenuBuilder
    {
        private readonly IContextMenuBuilder _builder;
        private readonly IMenu<TMenuContext> _menu;
        private readonly TMenuContext _context;

        public PluginContextMenuBuilder(IContextMenuBuilder builder, IMenu<TMenuContext> menu, TMenuContext context)
        {
            _builder = builder;
            _menu = menu;
            _context = context;
        }

        /// <summary>
        /// Lets every add-on menu of this context registered in the viewer's services add its items;
        /// the context is the first selected element (default when nothing is selected).
        /// </summary>
        public static void Build(IMainCommandSource model, IContextMenuBuilder contextMenu)
        {
            // With no selected object of the context type, context is the type's default and the
            // menus are still built with it.
            var context = model.GetSelectedObjects().OfType<TMenuContext>().FirstOrDefault();
            foreach (var menu in model.ServiceProvider.GetServices<IMenu<TMenuContext>>().ToList())
            {
                menu.Build(new PluginContextMenuBuilder<TMenuContext>(contextMenu, menu, context), context);
            }
        }

        public IEnumerable<string> ItemNames
        {
            get { return _builder.GetItemNames().ToArray(); }
        }

        public int Count
        {
            // Re-reads the item names from the viewer builder on each call, so it follows items
            // added or removed since.
            get { return ItemNames.Count(); }
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        public IMenuItemBuilder AddItem(string name, int index)
        {
            // The name is both the command parameter and the value captured by the command, so a
            // click reports this item's name.
            var item = _builder.InsertItem(name, index).WithCommand(GetCommand(name)).WithCommandParameter(name);
            return new PluginContextMenuItemBuilder<TMenuContext>(item, _menu, _context);
        }

        public ICheckableMenuItemBuilder AddCheckableItem(string name, int index)
        {
            var item = _builder.InsertCheckableItem(name, index);
            item.WithCommand(GetCommand(name)).WithCommandParameter(name);
            return new PluginCheckableContextMenuItemBuilder<TMenuContext>(item, _menu, _context);
        }

        public IMenuItemBuilder ReplaceItem(string name)
        {
            var item = _builder.GetItemBuilder(name);
            if (item == null)
            {
                // A name not in the menu is appended at the end, because the index equals the
                // builder's Count.
                return AddItem(name, _builder.Count);
            }

            item.WithCommand(GetCommand(name)).WithCommandParameter(name);
            return new PluginContextMenuItemBuilder<TMenuContext>(item, _menu, _context);
        }

        public void RemoveItem(string name)
        {
            // With duplicate names IndexOf finds the first, so only that one is removed; an absent
            // name leaves the menu unchanged.
            var index = _builder.GetItemNames().ToList().IndexOf(name);
            if (index == -1)
            {
                return;
            }

            _builder.RemoveItemAt(index);
        }

        public IMenuBuilder GetItem(string name)
        {
            return new PluginContextMenuBuilder<TMenuContext>(_builder.GetItem(name), _menu, _context);
        }

        private DelegateCommand<object> GetCommand(string name)
        {
            // The parameter s is ignored, and the click reports the captured name and the context
            // given at construction.
            return new DelegateCommand<object>(s => _menu.OnMenuItemClick(name, _context));
        }
    }
}
