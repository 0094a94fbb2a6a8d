/*
 * Builds and edits toolbar item models in a shared IList. ToolbarBuilder adds, finds and removes
 * items, and each Add or Get call returns a small builder wrapping one item. The item builders
 * keep no state but the item, so a fresh one is made on every call and any number may exist for
 * the same item. Derived builders hide the base With methods with new versions that return their
 * own interface, so a chain keeps the narrower type. When called through a base-typed reference,
 * the base versions run instead and return the base interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.VisualElements.Tools.Toolbars;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Builds toolbar items into an item list (the toolbar's items, or a menu button's submenu).
    /// </summary>
    public class ToolbarBuilder : IToolbarBuilder
    {
        private readonly IList _items;

        public ToolbarBuilder(IList items)
        {
            _items = items;
        }

        /// <summary>
        /// The names are copied with ToList, so later changes to the list do not alter a result
        /// already taken; entries that are not IToolbarItem are skipped.
        /// </summary>
        public IEnumerable<string> ItemNames => _items.OfType<IToolbarItem>().Select(x => x.Name).ToList();

        /// <summary>
        /// Counts every entry, separators included, and the Add overloads use this as the append
        /// position.
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// A separator is not put first, where it would separate nothing.
        /// </summary>
        public IToolbarBuilder AddSeparator()
        {
            // Appending uses Count as the index. On an empty list the separator is dropped, and on
            // a non-empty one it always lands last.
            AddSeparator(_items.Count);
            return this;
        }

        public void AddSeparator(int index)
        {
            // Example with three items: index 0 or 4 is ignored, while 1 to 3 insert, and index 3
            // appends after the last item.
            if (index <= 0 || index > _items.Count)
            {
                return;
            }
            // The separator receives its insert position, and nothing here updates it when items
            // are inserted or removed before it.
            _items.Insert(index, new ToolbarSeparator(index));
        }

        public IToolbarButtonItemBuilder AddButtonItem(string name)
        {
            return AddButtonItem(name, _items.Count);
        }

        public IToolbarButtonItemBuilder AddButtonItem(string name, int index)
        {
            // The item is inserted before its builder is returned, so it is in the toolbar even if
            // no With call follows.
            return new ToolbarButtonItemBuilder(Insert(new ToolbarButtonItem(name), index));
        }

        public IToolbarMenuButtonItemBuilder AddMenuItem(string name)
        {
            return AddMenuItem(name, _items.Count);
        }

        public IToolbarMenuButtonItemBuilder AddMenuItem(string name, int index)
        {
            return new ToolbarMenuButtonItemBuilder(Insert(new ToolbarMenuButtonItem(name), index));
        }

        public ToolbarSplitButtonItemBuilder AddSplitButtonItem(string name, int index)
        {
            // Unlike the other kinds, split buttons have no appending overload, and the concrete
            // builder type is returned.
            return new ToolbarSplitButtonItemBuilder(Insert(new ToolbarSplitButtonItem(name), index));
        }

        public IToolbarToggleButtonItemBuilder AddToggleItem(string name)
        {
            return AddToggleItem(name, _items.Count);
        }

        public IToolbarToggleButtonItemBuilder AddToggleItem(string name, int index)
        {
            return new ToolbarToggleButtonItemBuilder(Insert(new ToolbarToggleButtonItem(name), index));
        }

        public IToolbarInputItemBuilder AddInputItem(string name)
        {
            // Input items can only be appended.
            return new ToolbarInputItemBuilder(Insert(new ToolbarInputItem(name), _items.Count));
        }

        public IToolbarButtonItemBuilder GetButtonItem(string name)
        {
            var item = Find<ToolbarButtonItem>(name);
            // Returns null when no ToolbarButtonItem, or item of a type derived from it, has the
            // name; only the first match is wrapped.
            return item == null ? null : new ToolbarButtonItemBuilder(item);
        }

        public IToolbarMenuButtonItemBuilder GetMenuItem(string name)
        {
            var item = Find<ToolbarMenuButtonItem>(name);
            return item == null ? null : new ToolbarMenuButtonItemBuilder(item);
        }

        public IToolbarToggleButtonItemBuilder GetToggleItem(string name)
        {
            var item = Find<ToolbarToggleButtonItem>(name);
            return item == null ? null : new ToolbarToggleButtonItemBuilder(item);
        }

        public IToolbarInputItemBuilder GetInputItem(string name)
        {
            var item = Find<ToolbarInputItem>(name);
            return item == null ? null : new ToolbarInputItemBuilder(item);
        }

        public void Clear()
        {
            // Removes separators too, so afterwards Count is 0 and the next appended separator is
            // ignored.
            _items.Clear();
        }

        public void RemoveItemAt(int index)
        {
            // Unlike Insert, this passes the index through without clamping.
            _items.RemoveAt(index);
        }

        private T Insert<T>(T item, int index) where T : IToolbarItem
        {
            // The index is clamped into the range 0 to Count: with three items, -5 inserts first
            // and 100 appends.
            _items.Insert(Math.Max(0, Math.Min(index, _items.Count)), item);
            return item;
        }

        private T Find<T>(string name) where T : class, IToolbarItem
        {
            // Names are compared with ordinal, case-sensitive string equality, and the first match
            // in list order wins.
            return _items.OfType<T>().FirstOrDefault(x => x.Name == name);
        }
    }

    public class ToolbarButtonItemBuilder : IToolbarButtonItemBuilder
    {
        /// <summary>
        /// The wrapped item is the builder's only state. The caller's list holds the same item, so
        /// every With change is seen by the toolbar.
        /// </summary>
        private readonly ToolbarButtonItem _item;

        public ToolbarButtonItemBuilder(ToolbarButtonItem item)
        {
            _item = item;
        }

        public IToolbarButtonItemBuilder WithHeader(object header)
        {
            _item.Header = header;
            return this;
        }

        public IToolbarButtonItemBuilder WithIcon(ImageSource icon)
        {
            _item.Icon = icon;
            return this;
        }

        public IToolbarButtonItemBuilder WithCommand(ICommand command)
        {
            _item.Command = command;
            return this;
        }

        public IToolbarButtonItemBuilder WithCommandParameter(object commandParameter)
        {
            _item.CommandParameter = commandParameter;
            return this;
        }

        public IToolbarButtonItemBuilder WithIsEnabled(bool value)
        {
            _item.IsEnabled = value;
            return this;
        }

        public IToolbarButtonItemBuilder WithShowCaption(bool value)
        {
            _item.ShowCaption = value;
            return this;
        }

        public IToolbarButtonItemBuilder WithHint(object hint)
        {
            _item.Hint = hint;
            return this;
        }
    }

    public class ToolbarMenuButtonItemBuilder : ToolbarButtonItemBuilder, IToolbarMenuButtonItemBuilder
    {
        /// <summary>
        /// This is the same object as the base class's item, kept with its own type to reach
        /// members that only menu buttons have.
        /// </summary>
        private readonly ToolbarMenuButtonItem _item;

        public ToolbarMenuButtonItemBuilder(ToolbarMenuButtonItem item) : base(item)
        {
            _item = item;
        }

        /// <summary>
        /// Adding and removing go straight to the item's event, so a handler stays attached after
        /// the builder is dropped.
        /// </summary>
        public event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested
        {
            add { _item.SubmenuRequested += value; }
            remove { _item.SubmenuRequested -= value; }
        }

        /// <summary>
        /// Each new method calls the base setter and returns this again, typed as the menu-button
        /// interface.
        /// </summary>
        public new IToolbarMenuButtonItemBuilder WithHeader(object header)
        {
            base.WithHeader(header);
            return this;
        }

        public new IToolbarMenuButtonItemBuilder WithIcon(ImageSource icon)
        {
            base.WithIcon(icon);
            return this;
        }

        public new IToolbarMenuButtonItemBuilder WithShowCaption(bool value)
        {
            base.WithShowCaption(value);
            return this;
        }

        public new IToolbarMenuButtonItemBuilder WithIsEnabled(bool value)
        {
            base.WithIsEnabled(value);
            return this;
        }

        public new IToolbarMenuButtonItemBuilder WithHint(object hint)
        {
            base.WithHint(hint);
            return this;
        }

        public IToolbarMenuButtonItemBuilder WithCaptionMaxWidth(double maxWidth)
        {
            _item.CaptionMaxWidth = maxWidth;
            return this;
        }

        public IToolbarMenuButtonItemBuilder WithCaptionSuffix(string suffix)
        {
            _item.CaptionSuffix = suffix;
            return this;
        }
    }

    /// <summary>
    /// Command and icon keep the split button builder, so the submenu can be asked for after them.
    /// </summary>
    public class ToolbarSplitButtonItemBuilder : ToolbarButtonItemBuilder, IToolBarSplitButtonItemBuilder
    {
        private readonly ToolbarSplitButtonItem _item;

        public ToolbarSplitButtonItemBuilder(ToolbarSplitButtonItem item) : base(item)
        {
            _item = item;
        }

        public event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested
        {
            add { _item.SubmenuRequested += value; }
            remove { _item.SubmenuRequested -= value; }
        }

        /// <summary>
        /// Only command and icon are hidden here. Other base With calls return the base interface
        /// and end the split-button chain.
        /// </summary>
        public new ToolbarSplitButtonItemBuilder WithCommand(ICommand command)
        {
            base.WithCommand(command);
            return this;
        }

        public new ToolbarSplitButtonItemBuilder WithIcon(ImageSource icon)
        {
            base.WithIcon(icon);
            return this;
        }
    }

    public class ToolbarToggleButtonItemBuilder : ToolbarButtonItemBuilder, IToolbarToggleButtonItemBuilder
    {
        private readonly ToolbarToggleButtonItem _item;

        public ToolbarToggleButtonItemBuilder(ToolbarToggleButtonItem item) : base(item)
        {
            _item = item;
        }

        public IToolbarToggleButtonItemBuilder WithIsChecked(bool value)
        {
            _item.IsChecked = value;
            return this;
        }

        public IToolbarToggleButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand)
        {
            _item.StateCommand = toggleCommand;
            return this;
        }
    }

    public class ToolbarInputItemBuilder : ToolbarButtonItemBuilder, IToolbarInputItemBuilder
    {
        private readonly ToolbarInputItem _item;

        public ToolbarInputItemBuilder(ToolbarInputItem item) : base(item)
        {
            _item = item;
        }

        public IToolbarInputItemBuilder WithTotalCount(int? totalCount)
        {
            _item.TotalCount = totalCount;
            return this;
        }

        public IToolbarInputItemBuilder WithForeground(Brush foreground)
        {
            _item.Foreground = foreground;
            return this;
        }
    }
}
