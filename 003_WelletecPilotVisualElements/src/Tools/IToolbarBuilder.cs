using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.VisualElements.Tools.Toolbars;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Fills a toolbar (or a toolbar button's submenu) by item name; the items are the Theme's
    /// toolbar items, shown by its toolbar stripe.
    /// </summary>
    public interface IToolbarBuilder
    {
        /// <summary>
        /// Returns the builder, so the fillers can go on adding after it.
        /// </summary>
        IToolbarBuilder AddSeparator();

        void AddSeparator(int index);

        IToolbarButtonItemBuilder AddButtonItem(string name);

        IToolbarButtonItemBuilder AddButtonItem(string name, int index);

        IToolbarMenuButtonItemBuilder AddMenuItem(string name);

        IToolbarMenuButtonItemBuilder AddMenuItem(string name, int index);

        IToolbarToggleButtonItemBuilder AddToggleItem(string name);

        IToolbarToggleButtonItemBuilder AddToggleItem(string name, int index);

        IToolbarInputItemBuilder AddInputItem(string name);

        /// <summary>
        /// The builder of the named item of that kind, or null when there is none.
        /// </summary>
        IToolbarButtonItemBuilder GetButtonItem(string name);

        IToolbarMenuButtonItemBuilder GetMenuItem(string name);

        IToolbarToggleButtonItemBuilder GetToggleItem(string name);

        IEnumerable<string> ItemNames { get; }

        int Count { get; }

        void Clear();

        void RemoveItemAt(int index);
    }

    /// <summary>
    /// Sets up one toolbar button; each call returns the builder for the next.
    /// </summary>
    public interface IToolbarButtonItemBuilder
    {
        IToolbarButtonItemBuilder WithHeader(object header);

        IToolbarButtonItemBuilder WithIcon(ImageSource icon);

        IToolbarButtonItemBuilder WithCommand(ICommand command);

        IToolbarButtonItemBuilder WithCommandParameter(object commandParameter);

        IToolbarButtonItemBuilder WithIsEnabled(bool value);

        /// <summary>
        /// Whether the button shows its header beside the icon.
        /// </summary>
        IToolbarButtonItemBuilder WithShowCaption(bool value);

        IToolbarButtonItemBuilder WithHint(object hint);
    }

    public interface IToolbarToggleButtonItemBuilder : IToolbarButtonItemBuilder
    {
        IToolbarToggleButtonItemBuilder WithIsChecked(bool value);

        /// <summary>
        /// The button shows and switches the checked state of the given command.
        /// </summary>
        IToolbarToggleButtonItemBuilder WithStateCommand(IToggleDelegateCommand toggleCommand);
    }

    /// <summary>
    /// A menu button asks for its submenu each time it opens; Builder fills it.
    /// </summary>
    public class SubmenuRequestedEventArgs : EventArgs
    {
        public SubmenuRequestedEventArgs(IToolbarBuilder builder)
        {
            Builder = builder;
        }

        public IToolbarBuilder Builder { get; }
    }
}
