using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Fills one level of a context menu (or a submenu) by item name; the items are WPF menu items
    /// named as given.
    /// </summary>
    public interface IContextMenuBuilder
    {
        void AddSeparator();

        void AddSeparator(int index);

        IMenuItemBuilder AddItem(string name);

        ICheckableMenuItemBuilder AddCheckableItem(string name);

        ICompareToggleMenuItemBuilder AddCompareToggleItem(string name);

        IMenuItemBuilder AddMoreItem(string name);

        IVersionableMenuItemBuilder AddVersionableItem(string name);

        IMenuItemBuilder InsertItem(string name, int index);

        ICheckableMenuItemBuilder InsertCheckableItem(string name, int index);

        /// <summary>
        /// The names of this level's items, or, given a name, of that item's submenu items.
        /// </summary>
        IEnumerable<string> GetItemNames(string name = null);

        /// <summary>
        /// The submenu of the named item, or null when there is no such item.
        /// </summary>
        IContextMenuBuilder GetItem(string name);

        IMenuItemBuilder GetItemBuilder(string name);

        /// <summary>
        /// True when the level holds no menu item (separators do not count).
        /// </summary>
        bool IsEmpty();

        void Clear();

        void RemoveItemAt(int index);

        int Count { get; }
    }

    /// <summary>
    /// Sets up one menu item; each call returns the builder for the next.
    /// </summary>
    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(object header);

        IMenuItemBuilder WithHeaderObject(object header);

        IMenuItemBuilder WithCommand(ICommand command);

        IMenuItemBuilder WithCommandParameter(object commandParameter);

        IMenuItemBuilder WithIcon(ImageSource icon);

        IMenuItemBuilder WithIsEnabled(bool value);

        IMenuItemBuilder WithIsVisible(bool value);

        /// <summary>
        /// Shows the item as the menu's default one (bold).
        /// </summary>
        void MakeDefault();

        /// <summary>
        /// The item is shown only while it is enabled.
        /// </summary>
        void BindVisibleToEnabled();

        /// <summary>
        /// Gives the item a submenu; with fillOnOpening the submenu is filled anew each time it
        /// opens.
        /// </summary>
        IContextMenuBuilder CreateSubMenu(Action<IContextMenuBuilder> fillOnOpening = null);
    }

    /// <summary>
    /// Sets up the compare-mode item of the compare submenu.
    /// </summary>
    public interface ICompareToggleMenuItemBuilder : IMenuItemBuilder
    {
        ICompareToggleMenuItemBuilder WithCompareMode(bool isOverlay, bool isText, bool isManual, bool isByPages);

        ICompareToggleMenuItemBuilder WithIsAutoEnabled(bool isAutoEnabled);
    }
}
