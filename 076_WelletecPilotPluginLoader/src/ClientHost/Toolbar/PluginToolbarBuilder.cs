/*
 * Adapts the host toolbar builder to the plugin SDK toolbar interface for one toolbar and its
 * context. Adding or replacing an item creates or finds a host item, attaches a command that calls
 * the toolbar's OnToolbarItemClick with the item name and context, and wraps the host item in a
 * plugin item builder that is kept for disposal. Submenus are built by creating a nested builder
 * over the builder supplied with the host's SubmenuRequested event, passing it to the plugin
 * handler, and disposing it right afterwards. Disposing this builder disposes every item builder
 * it has handed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    public class PluginToolbarBuilder<TToolbarContext> : IToolbarBuilder
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IToolbarBuilder _builder;
        private readonly IToolbar<TToolbarContext> _toolbar;
        private readonly TToolbarContext _toolbarContext;
        /// <summary>
        /// Holds every item builder made by the three wrapping helpers, so they can all be disposed
        /// together in Dispose.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public PluginToolbarBuilder(
            Welletec.Pilot.VisualElements.Tools.IToolbarBuilder builder,
            IToolbar<TToolbarContext> toolbar,
            TToolbarContext toolbarContext)
        {
            _builder = builder;
            _toolbar = toolbar;
            _toolbarContext = toolbarContext;
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        public IToolbarButtonItemBuilder AddButtonItem(string name, int index)
        {
            var toolbarButtonItemBuilder = _builder.AddButtonItem(name, index);
            return GetToolbarButtonItemBuilder(name, toolbarButtonItemBuilder);
        }

        public IToolbarMenuButtonItemBuilder AddMenuButtonItem(string name, int index)
        {
            var toolbarMenuButtonItemBuilder = _builder.AddMenuItem(name, index);
            return GetToolbarMenuButtonItemBuilder(name, toolbarMenuButtonItemBuilder);
        }

        public IToolbarToggleButtonItemBuilder AddToggleButtonItem(string name, int index)
        {
            var toolbarToggleButtonItemBuilder = _builder.AddToggleItem(name, index);
            return GetToolbarToggleButtonItemBuilder(name, toolbarToggleButtonItemBuilder);
        }

        /// <summary>
        /// Reuses an existing item of that name, wrapping it with a fresh command, and otherwise
        /// appends a new item at index Count; e.g. with 3 items, a missing name is added at index
        /// 3.
        /// </summary>
        public IToolbarButtonItemBuilder ReplaceButtonItem(string name)
        {
            var existingItem = _builder.GetButtonItem(name);
            if (existingItem == null)
                return AddButtonItem(name, _builder.Count);
            return GetToolbarButtonItemBuilder(name, existingItem);
        }

        /// <summary>
        /// Works like ReplaceButtonItem, but for menu items.
        /// </summary>
        public IToolbarMenuButtonItemBuilder ReplaceMenuButtonItem(string name)
        {
            var existingItem = _builder.GetMenuItem(name);
            if (existingItem == null)
                return AddMenuButtonItem(name, _builder.Count);
            return GetToolbarMenuButtonItemBuilder(name, existingItem);
        }

        /// <summary>
        /// Each call subscribes one more handler to SubmenuRequested, so the plugin handler runs
        /// once per call made.
        /// </summary>
        public void HandleMenuButtonItemSubmenu(string name, IToolbarItemSubmenuHandler itemSubmenuHandler)
        {
            var toolbarButtonItemBuilder = _builder.GetMenuItem(name);
            toolbarButtonItemBuilder.SubmenuRequested += (s, e) =>
            {
                // The nested builder lives only for this one request; after the handler returns it
                // is disposed, together with the item builders the handler created.
                using (var pluginToolbarBuilder = new PluginToolbarBuilder<TToolbarContext>(e.Builder, _toolbar, _toolbarContext))
                    itemSubmenuHandler.OnSubmenuRequested(pluginToolbarBuilder);
            };
        }

        /// <summary>
        /// Returns the existing menu item with a fresh command, or appends a new one at the end
        /// when it is absent.
        /// </summary>
        public IToolbarMenuButtonItemBuilder GetMenuButtonItem(string name, IToolbarItemSubmenuHandler itemSubmenuHandler)
        {
            var existingItem = _builder.GetMenuItem(name);
            if (existingItem == null)
                return AddMenuButtonItem(name, _builder.Count);
            return GetToolbarMenuButtonItemBuilder(name, existingItem);
        }

        /// <summary>
        /// Works like ReplaceButtonItem, but for toggle items.
        /// </summary>
        public IToolbarToggleButtonItemBuilder ReplaceToggleButtonItem(string name)
        {
            var existingItem = _builder.GetToggleItem(name);
            if (existingItem == null)
                return AddToggleButtonItem(name, _builder.Count);
            return GetToolbarToggleButtonItemBuilder(name, existingItem);
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can enumerate it while items are being removed.
        /// </summary>
        public IEnumerable<string> ItemNames
        {
            get { return _builder.ItemNames.ToList(); }
        }

        public int Count
        {
            get { return _builder.Count; }
        }

        public void RemoveItem(string itemName)
        {
            // The position in ItemNames is used as the index for RemoveItemAt, so names and item
            // indexes must line up; e.g. names [a, b, c] and "b" remove index 1. An unknown name
            // is ignored.
            var removeIndex = ItemNames.ToList().IndexOf(itemName);
            if (removeIndex == -1)
                return;
            _builder.RemoveItemAt(removeIndex);
        }

        /// <summary>
        /// Creates a new command on each call, bound to the item name; a click passes that name and
        /// this builder's context to the toolbar, and the command parameter is ignored.
        /// </summary>
        private Microsoft.Practices.Prism.Commands.DelegateCommand<Object> GetCommand(string name)
        {
            return new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(s => _toolbar.OnToolbarItemClick(name, _toolbarContext));
        }

        /// <summary>
        /// Used by both the add and replace paths. It attaches the command before wrapping and
        /// gives the wrapper the same command so that WithHint can set its hint.
        /// </summary>
        private IToolbarButtonItemBuilder GetToolbarButtonItemBuilder(string name, Welletec.Pilot.VisualElements.Tools.IToolbarButtonItemBuilder builder)
        {
            var pluginCommand = GetCommand(name);
            builder.WithCommand(pluginCommand);
            var toolbarButtonItemBuilder = new PluginToolbarButtonItemBuilder(builder, pluginCommand);
            _disposables.Add(toolbarButtonItemBuilder);
            return toolbarButtonItemBuilder;
        }

        private IToolbarMenuButtonItemBuilder GetToolbarMenuButtonItemBuilder(string name, Welletec.Pilot.VisualElements.Tools.IToolbarMenuButtonItemBuilder builder)
        {
            var pluginCommand = GetCommand(name);
            builder.WithCommand(pluginCommand);
            var pluginToolbarMenuButtonItemBuilder =
                new PluginToolbarMenuButtonItemBuilder<TToolbarContext>(builder, _toolbar, _toolbarContext, pluginCommand);
            _disposables.Add(pluginToolbarMenuButtonItemBuilder);
            return pluginToolbarMenuButtonItemBuilder;
        }

        private IToolbarToggleButtonItemBuilder GetToolbarToggleButtonItemBuilder(string name, Welletec.Pilot.VisualElements.Tools.IToolbarToggleButtonItemBuilder builder)
        {
            var pluginCommand = GetCommand(name);
            builder.WithCommand(pluginCommand);
            var toolbarToggleButtonItemBuilder = new PluginToolbarToggleButtonItemBuilder(builder, pluginCommand);
            _disposables.Add(toolbarToggleButtonItemBuilder);
            return toolbarToggleButtonItemBuilder;
        }

        /// <summary>
        /// Only the item builders are disposed; the host builder itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _disposables.ForEach(x => x.Dispose());
        }
    }
}
