/*
 * Fluent contract for building a toolbar. The toolbar builder inserts separators, buttons, menu
 * buttons and toggles at given indexes, and each Add call returns an item builder whose With
 * methods return that builder, so settings chain in one expression. Items can later be looked up
 * by name, removed by index or cleared. Menu and toggle items can take their checked state from an
 * IToggleDelegateCommand, and menu buttons raise SubmenuRequested with SubmenuRequestedEventArgs.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;

namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    public interface IToolbarBuilder
    {
        void AddSeparator(int index);
        IToolbarButtonItemBuilder AddButtonItem(string name, int index);
        IToolbarMenuButtonItemBuilder AddMenuItem(string name, int index);
        IToolbarToggleButtonItemBuilder AddToggleItem(string name, int index);
        int Count { get; }
        IEnumerable<IToolbarItem> Items { get; }
        void Clear();

        void RemoveItemAt(int index);

        /// <summary>
        /// Looks up an item by the name it was added under.
        /// </summary>
        IToolbarButtonItemBuilder GetButtonItem(string name);
        IToolbarMenuButtonItemBuilder GetMenuItem(string name);
        /// <summary>
        /// Inserts an item that is already built, without going through the item builders.
        /// </summary>
        void Insert(int index, IToolbarItem item);
    }

    public interface IToolbarButtonItemBuilder
    {
        IToolbarButtonItemBuilder WithHeader(object header);
        IToolbarButtonItemBuilder WithIcon(ImageSource icon);
        IToolbarButtonItemBuilder WithCommand(System.Windows.Input.ICommand command);
        IToolbarButtonItemBuilder WithCommandParameter(object commandParameter);
        IToolbarButtonItemBuilder WithIsEnabled(bool value);
        IToolbarButtonItemBuilder WithShowCaption(bool value);
        IToolbarButtonItemBuilder WithHint(object hint);
    }

    public interface IToolbarMenuButtonItemBuilder : IToolbarButtonItemBuilder
    {
        event System.EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;

        IToolbarMenuButtonItemBuilder WithIsChecked(bool value);
        IToolbarMenuButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand);
    }

    public interface IToolbarToggleButtonItemBuilder : IToolbarButtonItemBuilder
    {
        IToolbarToggleButtonItemBuilder WithIsChecked(bool value);
        IToolbarToggleButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand);

        /// <summary>
        /// The name the toggle item was added under.
        /// </summary>
        string Name { get; }
    }
}
