using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Menu host of the older plug-in menu interfaces (IMainMenu, ISystemTrayMenu, IObjectContextMenu,
    /// ITaskContextMenu): the items a plug-in adds go into the client's menu builder, and a click on
    /// one is reported to the plug-in's OnMenuItemClick by the item's name.
    /// </summary>
    public class MenuHostItem : IMenuHost, IDisposable
    {
        private readonly IContextMenuBuilder _builder;
        private readonly Action<string> _onMenuItemClick;

        public MenuHostItem(IContextMenuBuilder builder, IMainMenu menu)
            : this(builder, menu.OnMenuItemClick)
        {
        }

        public MenuHostItem(IContextMenuBuilder builder, ISystemTrayMenu menu)
            : this(builder, menu.OnMenuItemClick)
        {
        }

        public MenuHostItem(IContextMenuBuilder builder, IObjectContextMenu menu)
            : this(builder, menu.OnMenuItemClick)
        {
        }

        public MenuHostItem(IContextMenuBuilder builder, ITaskContextMenu menu)
            : this(builder, menu.OnMenuItemClick)
        {
        }

        private MenuHostItem(IContextMenuBuilder builder, Action<string> onMenuItemClick)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            _builder = builder;
            _onMenuItemClick = onMenuItemClick;
        }

        public IEnumerable<string> GetItems(string parentName = null)
        {
            return _builder.GetItemNames(parentName).ToList();
        }

        public void AddItem(string name, string displayName, byte[] icon, int index)
        {
            AddItem(name, displayName, icon, index, true);
        }

        public void AddItem(string name, string displayName, byte[] icon, int index, bool isEnabled)
        {
            Fill(_builder.InsertItem(name, index), name, displayName, icon, isEnabled);
        }

        public void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index)
        {
            AddSubItem(parentName, name, displayName, icon, index, true);
        }

        /// <summary>
        /// A sub-item of a parent the menu does not hold is dropped.
        /// </summary>
        public void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index, bool isEnabled)
        {
            var subMenu = _builder.GetItem(parentName);
            if (subMenu == null)
                return;

            Fill(subMenu.InsertItem(name, index), name, displayName, icon, isEnabled);
        }

        public void AddSeparator(int index)
        {
            _builder.AddSeparator(index);
        }

        private void Fill(IMenuItemBuilder item, string name, string displayName, byte[] icon, bool isEnabled)
        {
            item.WithHeader(displayName)
                .WithCommand(new DelegateCommand<object>(o => _onMenuItemClick(name)))
                .WithCommandParameter(name)
                .WithIsEnabled(isEnabled);
            if (icon != null)
                item.WithIcon(ByteImageConverter.Convert(icon));
        }

        /// <summary>
        /// Nothing to release: the items stay in the menu they were added to.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
