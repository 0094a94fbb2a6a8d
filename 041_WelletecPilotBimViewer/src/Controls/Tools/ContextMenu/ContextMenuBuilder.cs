using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu
{
    /// <summary>
    /// Builds menu items into an item list (a ContextMenu's or a MenuItem's Items). The attached
    /// Director property makes an element's context menu anew from its director each time it opens.
    /// </summary>
    public class ContextMenuBuilder : IContextMenuBuilder
    {
        public static readonly DependencyProperty DirectorProperty =
            DependencyProperty.RegisterAttached("Director", typeof(IContextMenuDirector), typeof(ContextMenuBuilder), new PropertyMetadata(null, OnDirectorChanged));

        private readonly IList _items;

        public ContextMenuBuilder(IList items)
        {
            _items = items;
        }

        public int Count => _items.Count;

        private static void OnDirectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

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

            var menu = new System.Windows.Controls.ContextMenu();
            menu.SetValue(AutomationProperties.AutomationIdProperty, director.MenuName);
            director.Construct(new ContextMenuBuilder(menu.Items), owner);
            owner.ContextMenu = menu;
        }

        public void AddSeparator()
        {
            _items.Add(new Separator());
        }

        public void AddSeparator(int index)
        {
            _items.Insert(index, new Separator());
        }

        public IContextMenuItemBuilder AddItem(string name)
        {
            return new ContextMenuItemBuilder(Add(name, _items.Count));
        }

        public IContextMenuCheckableItemBuilder AddCheckableItem(string name)
        {
            return new ContextMenuCheckableItemBuilder(Add(name, _items.Count));
        }

        public IContextMenuItemBuilder InsertItem(string name, int index)
        {
            return new ContextMenuItemBuilder(Add(name, index));
        }

        public IContextMenuCheckableItemBuilder InsertCheckableItem(string name, int index)
        {
            return new ContextMenuCheckableItemBuilder(Add(name, index));
        }

        public IEnumerable<string> GetItemNames(string name = null)
        {
            var items = name == null ? _items : Find(name)?.Items;
            if (items == null)
            {
                return Enumerable.Empty<string>();
            }
            return items.OfType<MenuItem>().Select(x => x.Name).ToList();
        }

        public IContextMenuBuilder GetItem(string name)
        {
            var item = Find(name);
            return item == null ? null : new ContextMenuBuilder(item.Items);
        }

        public IContextMenuItemBuilder GetItemBuilder(string name)
        {
            var item = Find(name);
            return item == null ? null : new ContextMenuItemBuilder(item);
        }

        public bool IsEmpty()
        {
            return !_items.OfType<MenuItem>().Any();
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveItemAt(int index)
        {
            _items.RemoveAt(index);
        }

        private MenuItem Add(string name, int index)
        {
            var item = new MenuItem { Name = name };
            _items.Insert(index, item);
            return item;
        }

        private MenuItem Find(string name)
        {
            return _items.OfType<MenuItem>().FirstOrDefault(x => x.Name == name);
        }
    }

    /// <summary>
    /// Sets up one WPF menu item.
    /// </summary>
    public class ContextMenuItemBuilder : IContextMenuItemBuilder
    {
        private readonly MenuItem _item;

        public ContextMenuItemBuilder(MenuItem item)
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
            _item.Header = header;
            return this;
        }

        public IContextMenuItemBuilder WithHeaderObject(object header)
        {
            _item.Header = header;
            return this;
        }

        public IContextMenuItemBuilder WithTooltip(string tooltip)
        {
            _item.ToolTip = tooltip;
            return this;
        }

        public IContextMenuItemBuilder WithCommand(ICommand command)
        {
            _item.Command = command;
            return this;
        }

        public IContextMenuItemBuilder WithCommandParameter(object commandParameter)
        {
            _item.CommandParameter = commandParameter;
            return this;
        }

        public IContextMenuItemBuilder WithIcon(ImageSource icon)
        {
            _item.Icon = icon == null ? null : new Image { Source = icon, Width = 16, Height = 16 };
            return this;
        }

        public IContextMenuItemBuilder WithInputGestureText(string inputGestureText)
        {
            _item.InputGestureText = inputGestureText;
            return this;
        }

        public IContextMenuItemBuilder WithIsEnabled(bool value)
        {
            _item.IsEnabled = value;
            return this;
        }

        public IContextMenuItemBuilder WithIsVisible(bool value)
        {
            _item.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            return this;
        }

        public void MakeDefault()
        {
            _item.FontWeight = FontWeights.Bold;
        }

        public void BindVisibleToEnabled()
        {
            _item.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(UIElement.IsEnabled))
            {
                Source = _item,
                Converter = new BooleanToVisibilityConverter()
            });
        }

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
            _item.IsCheckable = true;
        }

        public IContextMenuCheckableItemBuilder WithIsChecked(bool value)
        {
            _item.IsChecked = value;
            return this;
        }

        public IContextMenuCheckableItemBuilder WithGroupName(string groupName)
        {
            Welletec.Pilot.VisualElements.Tools.MenuItemBehavior.SetCheckableGroupName(_item, groupName);
            return this;
        }
    }
}
