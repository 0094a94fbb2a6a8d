/*
 * Builds a toolbar. It adds separators and plain, menu and toggle buttons at an index, and each
 * call returns an item builder for further settings. It can also replace existing items by name,
 * attach submenu handlers, list item names and count, and remove items. Items are addressed by
 * name throughout, and both this builder and the item builders are IDisposable.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbarBuilder : IDisposable
    {
        void AddSeparator(int index);
        IToolbarButtonItemBuilder AddButtonItem(string name, int index);
        IToolbarMenuButtonItemBuilder AddMenuButtonItem(string name, int index);
        IToolbarToggleButtonItemBuilder AddToggleButtonItem(string name, int index);
        IToolbarButtonItemBuilder ReplaceButtonItem(string name);
        IToolbarMenuButtonItemBuilder ReplaceMenuButtonItem(string name);
        void HandleMenuButtonItemSubmenu(string name, IToolbarItemSubmenuHandler itemSubmenuHandler);
        IToolbarMenuButtonItemBuilder GetMenuButtonItem(string name, IToolbarItemSubmenuHandler itemSubmenuHandler);
        IToolbarToggleButtonItemBuilder ReplaceToggleButtonItem(string name);
        IEnumerable<string> ItemNames { get; }
        int Count { get; }
        void RemoveItem(string itemName);
    }
}
