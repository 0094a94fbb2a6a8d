/*
 * Appends and inserts WPF MenuItems into an item list, and edits the items through fluent
 * builders. Separators, counting, names and removal go to the wrapped list builder, while new
 * items are inserted directly into the same IList. The attached Director property hooks
 * ContextMenuOpening. On every opening, a new ContextMenu is made and the director fills it
 * through a fresh builder. GetItem and CreateSubMenu wrap an item's own Items, so the same code
 * builds nested submenus.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ItemListBuilder = Welletec.Pilot.VisualElements.Tools.ContextMenuBuilder;
using MenuItemBuilder = Welletec.Pilot.VisualElements.Tools.MenuItemBuilder;

namespace Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu
{
    /// <summary>
    /// Builds menu items into an item list (a ContextMenu's or a MenuItem's Items), the list itself
    /// kept by 003's builder. The attached Director property makes an element's context menu anew
    /// from its director each time it opens.
    /// </summary>
    public class ContextMenuBuilder : IContextMenuBuilder
    {
        /// <summary>
        /// Registered with a change callback, so setting the property on an element is what wires
        /// the element's opening handler. The default value is null, which means no director.
        /// </summary>
        public static readonly DependencyProperty DirectorProperty =
            DependencyProperty.RegisterAttached("Director", typeof(IContextMenuDirector), typeof(ContextMenuBuilder), new PropertyMetadata(null, OnDirectorChanged));

        /// <summary>
        /// _items and _list share one collection, so items inserted here and separators added
        /// through _list end up in the same list.
        /// </summary>
        private readonly IList _items;
        private readonly ItemListBuilder _list;

        public ContextMenuBuilder(IList items)
        {
            _items = items;
            _list = new ItemListBuilder(items);
        }

        public int Count => _list.Count;

        public static void SetDirector(DependencyObject element, IContextMenuDirector value)
        {
            element.SetValue(DirectorProperty, value);
        }

        public static IContextMenuDirector GetDirector(DependencyObject element)
        {
            return (IContextMenuDirector)element.GetValue(DirectorProperty);
        }

        private static void OnDirectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

            // The handler is removed before it is added, so setting Director several times never
            // attaches it twice. When Director goes back to null, the handler stays attached and
            // simply returns early.
            element.ContextMenuOpening -= OnContextMenuOpening;
            element.ContextMenuOpening += OnContextMenuOpening;
            // An empty menu lets the element raise ContextMenuOpening, where the real one is built.
            if (element.ContextMenu == null)
            {
                element.ContextMenu = new System.Windows.Controls.ContextMenu();
            }
        }

        /// <summary>
        /// Builds the sender's context menu from its attached director; with no director the menu
        /// is left as it is.
        /// </summary>
        public static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var owner = (FrameworkElement)sender;
            var director = (IContextMenuDirector)owner.GetValue(DirectorProperty);
            if (director == null)
            {
                return;
            }

            // A new menu is made on every opening, so items from earlier openings never pile up. A
            // director can also build a different menu each time for the current state of the
            // owner.
            var menu = new System.Windows.Controls.ContextMenu();
            // The menu's AutomationId is the director's MenuName, so UI automation can find each
            // kind of menu by that name.
            menu.SetValue(AutomationProperties.AutomationIdProperty, director.MenuName);
            // The director fills the new menu's Items before the menu is assigned to the owner.
            director.Construct(new ContextMenuBuilder(menu.Items), owner);
            owner.ContextMenu = menu;
        }

        public void AddSeparator() => _list.AddSeparator();

        public void AddSeparator(int index) => _list.AddSeparator(index);

        public IContextMenuItemBuilder AddItem(string name)
        {
            // Appending at _items.Count places the new item after everything already in the list,
            // including separators and any entries that are not MenuItems.
            return new ContextMenuItemBuilder(Add(name, _items.Count));
        }

        public IContextMenuCheckableItemBuilder AddCheckableItem(string name)
        {
            return new ContextMenuCheckableItemBuilder(Add(name, _items.Count));
        }

        public IContextMenuItemBuilder InsertItem(string name, int index)
        {
            // The index goes straight to IList.Insert, so it counts separators as well. An index
            // below 0 or above Count makes Insert throw.
            return new ContextMenuItemBuilder(Add(name, index));
        }

        public IContextMenuCheckableItemBuilder InsertCheckableItem(string name, int index)
        {
            return new ContextMenuCheckableItemBuilder(Add(name, index));
        }

        public IEnumerable<string> GetItemNames(string name = null) => _list.GetItemNames(name);

        public IContextMenuBuilder GetItem(string name)
        {
            var item = Find(name);
            // Returns a builder over the found item's own Items, so items added through it form
            // that item's submenu. The result is null when no direct child has that Name.
            return item == null ? null : new ContextMenuBuilder(item.Items);
        }

        public IContextMenuItemBuilder GetItemBuilder(string name)
        {
            var item = Find(name);
            return item == null ? null : new ContextMenuItemBuilder(item);
        }

        public bool IsEmpty() => _list.IsEmpty();

        public void Clear() => _list.Clear();

        public void RemoveItemAt(int index) => _list.RemoveItemAt(index);

        private MenuItem Add(string name, int index)
        {
            // WPF accepts only a valid identifier as Name, so a name containing spaces or hyphens
            // throws ArgumentException here.
            var item = new MenuItem { Name = name };
            _items.Insert(index, item);
            return item;
        }

        private MenuItem Find(string name)
        {
            // Looks only at direct children and skips separators and other non-MenuItem entries.
            // If several items share a name, the first one in list order wins.
            return _items.OfType<MenuItem>().FirstOrDefault(x => x.Name == name);
        }
    }

    /// <summary>
    /// Sets up one WPF menu item through 003's item builder, adding what the viewer's interface
    /// has beyond it.
    /// </summary>
    public class ContextMenuItemBuilder : MenuItemBuilder, IContextMenuItemBuilder
    {
        /// <summary>
        /// This is the same MenuItem the base builder wraps. It is used directly for the properties
        /// the base does not set.
        /// </summary>
        private readonly MenuItem _item;

        public ContextMenuItemBuilder(MenuItem item) : base(item)
        {
            _item = item;
        }

        public IContextMenuItemBuilder WithName(string name)
        {
            _item.Name = name;
            return this;
        }

        public IContextMenuItemBuilder WithHeader(string header)
        {
            base.WithHeader(header);
            return this;
        }

        public new IContextMenuItemBuilder WithHeaderObject(object header)
        {
            base.WithHeaderObject(header);
            return this;
        }

        public IContextMenuItemBuilder WithTooltip(string tooltip)
        {
            _item.ToolTip = tooltip;
            return this;
        }

        public new IContextMenuItemBuilder WithCommand(ICommand command)
        {
            base.WithCommand(command);
            return this;
        }

        public new IContextMenuItemBuilder WithCommandParameter(object commandParameter)
        {
            base.WithCommandParameter(commandParameter);
            return this;
        }

        public new IContextMenuItemBuilder WithIcon(ImageSource icon)
        {
            base.WithIcon(icon);
            return this;
        }

        public IContextMenuItemBuilder WithInputGestureText(string inputGestureText)
        {
            _item.InputGestureText = inputGestureText;
            return this;
        }

        public new IContextMenuItemBuilder WithIsEnabled(bool value)
        {
            base.WithIsEnabled(value);
            return this;
        }

        public new IContextMenuItemBuilder WithIsVisible(bool value)
        {
            base.WithIsVisible(value);
            return this;
        }

        /// <summary>
        /// Items added through the returned builder become children of this item, and WPF shows a
        /// MenuItem that has children as a submenu.
        /// </summary>
        public IContextMenuBuilder CreateSubMenu()
        {
            return new ContextMenuBuilder(_item.Items);
        }
    }

    /// <summary>
    /// Sets up a checkable WPF menu item; items sharing a group name check one at a time.
    /// </summary>
    public class ContextMenuCheckableItemBuilder : ContextMenuItemBuilder, IContextMenuCheckableItemBuilder
    {
        private readonly MenuItem _item;

        public ContextMenuCheckableItemBuilder(MenuItem item) : base(item)
        {
            _item = item;
            // Setting IsCheckable in the constructor makes every item made by AddCheckableItem or
            // InsertCheckableItem toggle IsChecked when clicked.
            _item.IsCheckable = true;
        }

        public IContextMenuCheckableItemBuilder WithIsChecked(bool value)
        {
            _item.IsChecked = value;
            return this;
        }

        public IContextMenuCheckableItemBuilder WithGroupName(string groupName)
        {
            // The group is stored as an attached property on the item, and the shared behavior
            // uses it to keep one checked item per group.
            Welletec.Pilot.VisualElements.Tools.MenuItemBehavior.SetCheckableGroupName(_item, groupName);
            return this;
        }
    }
}
