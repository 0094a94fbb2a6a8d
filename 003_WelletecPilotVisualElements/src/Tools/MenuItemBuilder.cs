/*
 * Wraps one existing MenuItem and sets its properties through chained calls, each returning the
 * same builder. Submenus are built by a ContextMenuBuilder over the item's Items, and they can be
 * filled on demand through SubmenuOpened. The two MenuItem subclasses add plain properties that
 * raise no change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Sets up a WPF menu item.
    /// </summary>
    public class MenuItemBuilder : IMenuItemBuilder
    {
        private readonly MenuItem _item;

        public MenuItemBuilder(MenuItem item)
        {
            _item = item;
        }

        public IMenuItemBuilder WithHeader(object header)
        {
            _item.Header = header;
            return this;
        }

        public IMenuItemBuilder WithHeaderObject(object header)
        {
            _item.Header = header;
            return this;
        }

        public IMenuItemBuilder WithCommand(ICommand command)
        {
            _item.Command = command;
            return this;
        }

        public IMenuItemBuilder WithCommandParameter(object commandParameter)
        {
            _item.CommandParameter = commandParameter;
            return this;
        }

        public IMenuItemBuilder WithIcon(ImageSource icon)
        {
            // A null icon clears any previous icon; otherwise the source is wrapped in a new 16 by
            // 16 Image on each call.
            _item.Icon = icon == null ? null : new Image { Source = icon, Width = 16, Height = 16 };
            return this;
        }

        public IMenuItemBuilder WithIsEnabled(bool value)
        {
            _item.IsEnabled = value;
            return this;
        }

        public IMenuItemBuilder WithIsVisible(bool value)
        {
            // Collapsed rather than Hidden, so an invisible item takes no space in the menu.
            _item.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            return this;
        }

        public void MakeDefault()
        {
            _item.FontWeight = FontWeights.Bold;
        }

        public void BindVisibleToEnabled()
        {
            // Disabled items become collapsed, because false maps to Collapsed. This binding
            // replaces a visibility set earlier by WithIsVisible, and setting Visibility directly
            // afterwards removes the binding.
            _item.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(UIElement.IsEnabled))
            {
                Source = _item,
                Converter = new BooleanToVisibilityConverter()
            });
        }

        public IContextMenuBuilder CreateSubMenu(Action<IContextMenuBuilder> fillOnOpening = null)
        {
            // Items added through the returned builder go directly into this item's Items
            // collection.
            var subMenu = new ContextMenuBuilder(_item.Items);
            if (fillOnOpening != null)
            {
                // A placeholder gives the item its submenu arrow until the first opening fills it.
                _item.Items.Add(new MenuItem { IsEnabled = false });
                _item.SubmenuOpened += (sender, e) =>
                {
                    // SubmenuOpened bubbles up from nested submenus, so only an opening of this
                    // item itself runs the callback. It runs on every such opening, always with
                    // the same builder.
                    if (e.OriginalSource == _item)
                    {
                        fillOnOpening(subMenu);
                    }
                };
            }
            return subMenu;
        }
    }

    /// <summary>
    /// A menu item of a file version: when and by whom it was made, and why.
    /// </summary>
    public class VersionableMenuItem : MenuItem
    {
        public string CreatedDate { get; set; }

        public string Creator { get; set; }

        public string Reason { get; set; }
    }

    /// <summary>
    /// The compare-mode item: which comparison is on and whether the automatic one may be chosen.
    /// </summary>
    public class CompareModeMenuItem : MenuItem
    {
        public bool IsOverlay { get; set; }

        public bool IsText { get; set; }

        public bool IsManual { get; set; }

        public bool IsByPages { get; set; }

        public bool IsAutoEnabled { get; set; }
    }
}
