using System;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Toolbar button builder that asks for its submenu through an event.
    /// </summary>
    public interface IToolbarMenuButtonItemBuilder : IToolbarButtonItemBuilder
    {
        event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;

        /// <summary>
        /// Header and icon keep the menu builder, so the submenu can be asked for after them.
        /// </summary>
        new IToolbarMenuButtonItemBuilder WithHeader(object header);

        new IToolbarMenuButtonItemBuilder WithIcon(System.Windows.Media.ImageSource icon);

        new IToolbarMenuButtonItemBuilder WithShowCaption(bool value);

        new IToolbarMenuButtonItemBuilder WithHint(object hint);

        IToolbarMenuButtonItemBuilder WithCaptionMaxWidth(double maxWidth);

        IToolbarMenuButtonItemBuilder WithCaptionSuffix(string suffix);
    }
}
