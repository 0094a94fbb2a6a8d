/*
 * Fluent contract for assembling a context menu. The menu builder appends or inserts plain items,
 * checkable items and separators, and each item builder returns itself from its With methods, so
 * settings chain. CreateSubMenu returns a nested menu builder, so menus can nest to any depth.
 * GetItem and GetItemBuilder return existing entries by name so they can be changed later.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu
{
    public interface IContextMenuBuilder
    {
        void AddSeparator();
        void AddSeparator(int index);
        IContextMenuItemBuilder AddItem(string name);
        IContextMenuCheckableItemBuilder AddCheckableItem(string name);
        IContextMenuItemBuilder InsertItem(string name, int index);
        IContextMenuCheckableItemBuilder InsertCheckableItem(string name, int index);
        /// <summary>
        /// Returns item names; the name argument is optional and defaults to null.
        /// </summary>
        IEnumerable<string> GetItemNames(string name = null);
        IContextMenuBuilder GetItem(string name);
        IContextMenuItemBuilder GetItemBuilder(string name);
        /// <summary>
        /// Reports whether the menu has no items; Count gives how many it holds.
        /// </summary>
        bool IsEmpty();
        void Clear();
        void RemoveItemAt(int index);
        int Count { get; }
    }

    public interface IContextMenuItemBuilder
    {
        IContextMenuItemBuilder WithName(string name);
        IContextMenuItemBuilder WithHeader(string header);

        /// <summary>
        /// Header can be string or image
        /// </summary>
        IContextMenuItemBuilder WithHeaderObject(object header);
        IContextMenuItemBuilder WithTooltip(string tooltip);
        IContextMenuItemBuilder WithCommand(System.Windows.Input.ICommand command);
        IContextMenuItemBuilder WithCommandParameter(object commandParameter);
        IContextMenuItemBuilder WithIcon(System.Windows.Media.ImageSource icon);
        
        IContextMenuItemBuilder WithInputGestureText(string inputGestureText);

        IContextMenuItemBuilder WithIsEnabled(bool value);
        IContextMenuItemBuilder WithIsVisible(bool value);
        /// <summary>
        /// Marks this item as the menu's default entry.
        /// </summary>
        void MakeDefault();
        /// <summary>
        /// Ties the item's visibility to its enabled state.
        /// </summary>
        void BindVisibleToEnabled();

        IContextMenuBuilder CreateSubMenu();
    }

    public interface IContextMenuCheckableItemBuilder : IContextMenuItemBuilder
    {
        IContextMenuCheckableItemBuilder WithIsChecked(bool value);
        /// <summary>
        /// Assigns a group name to the checkable item.
        /// </summary>
        IContextMenuCheckableItemBuilder WithGroupName(string groupName);
    }
}
