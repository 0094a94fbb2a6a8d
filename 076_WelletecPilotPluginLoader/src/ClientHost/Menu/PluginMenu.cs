/*
 * Maps the plugin SDK's menu interfaces onto the host's context-menu builders, so plugin code can
 * add, replace, remove and nest items. Each item that is added or replaced gets a new
 * DelegateCommand. That command calls the menu's OnMenuItemClick with the item name and with the
 * context captured at construction. Each builder records the item and submenu builders it creates,
 * and Dispose works down through those lists, so disposing the root builder disposes everything
 * built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using IMenuItemBuilder = Welletec.Pilot.SDK.Menu.IMenuItemBuilder;
using ICheckableMenuItemBuilder = Welletec.Pilot.SDK.Menu.ICheckableMenuItemBuilder;

namespace Welletec.Pilot.PluginLoader.ClientHost.Menu
{
    /// <summary>
    /// Wraps one menu level. GetItem and WithSubmenu return further instances that share the same
    /// menu and context.
    /// </summary>
    public class PluginMenuBuilder<TMenuContext> : IMenuBuilder, IDisposable where TMenuContext : class
    {
        private readonly IContextMenuBuilder _builder;
        private readonly IMenu<TMenuContext> _menu;
        private readonly TMenuContext _context;
        /// <summary>
        /// Child builders handed out by this level, all disposed in Dispose.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public PluginMenuBuilder(IContextMenuBuilder builder, IMenu<TMenuContext> menu, TMenuContext context)
        {
            _builder = builder;
            _menu = menu;
            _context = context;
        }

        public IEnumerable<string> ItemNames
        {
            // Copied with ToArray, so later changes to the menu do not alter the returned
            // sequence.
            get { return _builder.GetItemNames().ToArray(); }
        }

        public int Count
        {
            // Re-reads every item name on each call.
            get { return ItemNames.Count(); }
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        public IMenuItemBuilder AddItem(string name, int index)
        {
            // The command ignores its argument and uses the name captured in its closure, though
            // the name is also set as the command parameter.
            var command = GetCommand(name);
            var builder = new PluginMenuItemBuilder<TMenuContext>(_builder.InsertItem(name, index)
                                                                          .WithCommand(command)
                                                                          .WithCommandParameter(name), _menu, _context);
            _disposables.Add(builder);
            return builder;
        }

        public ICheckableMenuItemBuilder AddCheckableItem(string name, int index)
        {
            var command = GetCommand(name);

            // The checkable builder is configured without using the chained return value, because
            // the wrapper needs the checkable-typed reference.
            var tmpBuilder = _builder.InsertCheckableItem(name, index);
            tmpBuilder.WithCommand(command).WithCommandParameter(name);
            var builder = new PluginCheckableMenuItemBuilder<TMenuContext>(tmpBuilder, _menu, _context);
            _disposables.Add(builder);
            return builder;
        }

        public IMenuItemBuilder ReplaceItem(string name)
        {
            var itemBuilder = _builder.GetItemBuilder(name);
            // An unknown name appends a new item. With items A and B, ReplaceItem("C") calls
            // AddItem("C", 2).
            if (itemBuilder == null)
                return AddItem(name, _builder.Count);

            // An existing item stays in its place and gets a fresh command bound to this builder's
            // menu and context.
            return GetItemBuilder(name, itemBuilder);
        }

        public void RemoveItem(string name)
        {
            // Only the first match counts. With items A, B and C, RemoveItem("B") removes index 1,
            // while RemoveItem("X") finds -1 and changes nothing.
            var index = _builder.GetItemNames().ToList().IndexOf(name);

            if (index == -1)
                return;

            _builder.RemoveItemAt(index);
        }

        public IMenuBuilder GetItem(string name)
        {
            // The returned wrapper is disposed together with this builder.
            var builder = new PluginMenuBuilder<TMenuContext>(_builder.GetItem(name), _menu, _context);
            _disposables.Add(builder);
            return builder;
        }

        private DelegateCommand<object> GetCommand(string name)
        {
            // Builds a new command on every call, and the lambda discards its argument s.
            return new DelegateCommand<object>(s => _menu.OnMenuItemClick(name, _context));
        }

        private IMenuItemBuilder GetItemBuilder(string name, Welletec.Pilot.VisualElements.Tools.IMenuItemBuilder builder)
        {
            var command = GetCommand(name);

            builder.WithCommand(command)
                   .WithCommandParameter(name);

            var itemBuilder = new PluginMenuItemBuilder<TMenuContext>(builder, _menu, _context);
            _disposables.Add(itemBuilder);
            return itemBuilder;
        }

        public void Dispose()
        {
            // Disposes only the tracked child builders, and they in turn dispose their own nested
            // submenus.
            _disposables.ForEach(x => x.Dispose());
        }
    }

    /// <summary>
    /// Wraps one host menu item. The submenu builders that WithSubmenu creates are owned by this
    /// item for disposal.
    /// </summary>
    public class PluginMenuItemBuilder<TMenuContext> : IMenuItemBuilder, IDisposable where TMenuContext : class
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IMenuItemBuilder _builder;
        private IMenu<TMenuContext> _menu;
        private readonly TMenuContext _context;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public PluginMenuItemBuilder(Welletec.Pilot.VisualElements.Tools.IMenuItemBuilder builder, IMenu<TMenuContext> menu, TMenuContext context)
        {
            _builder = builder;
            _menu = menu;
            _context = context;
        }

        public IMenuItemBuilder WithHeader(string header)
        {
            _builder.WithHeader(header);
            return this;
        }

        public IMenuItemBuilder WithIcon(byte[] icon)
        {
            // A null icon leaves the item unchanged.
            if (icon == null)
                return this;

            // The bytes go through ByteImageConverter and are cast to ImageSource before being
            // handed to the other overload.
            return WithIcon((System.Windows.Media.ImageSource)ByteImageConverter.Convert(icon));
        }

        public IMenuItemBuilder WithIcon(System.Windows.Media.ImageSource icon)
        {
            _builder.WithIcon(icon);
            return this;
        }

        public IMenuItemBuilder WithIsEnabled(bool value)
        {
            _builder.WithIsEnabled(value);
            return this;
        }

        public IMenuBuilder WithSubmenu()
        {
            var builder = new PluginMenuBuilder<TMenuContext>(_builder.CreateSubMenu(), _menu, _context);
            _disposables.Add(builder);
            return builder;
        }

        public void Dispose()
        {
            _disposables.ForEach(x => x.Dispose());
            // Released after the children are disposed, so the item no longer holds the menu.
            _menu = null;
        }
    }

    public class PluginCheckableMenuItemBuilder<TMenuContext> : PluginMenuItemBuilder<TMenuContext>, ICheckableMenuItemBuilder where TMenuContext : class
    {
        /// <summary>
        /// Kept separately because the base class stores only the non-checkable interface, which
        /// has no WithIsChecked.
        /// </summary>
        private readonly Welletec.Pilot.VisualElements.Tools.ICheckableMenuItemBuilder _builder;

        public PluginCheckableMenuItemBuilder(Welletec.Pilot.VisualElements.Tools.ICheckableMenuItemBuilder builder, IMenu<TMenuContext> menu, TMenuContext context)
            : base(builder, menu, context)
        {
            _builder = builder;
        }

        public ICheckableMenuItemBuilder WithIsChecked(bool value)
        {
            _builder.WithIsChecked(value);
            return this;
        }
    }
}
