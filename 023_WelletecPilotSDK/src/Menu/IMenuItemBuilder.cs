/*
 * Configures one menu item through chained calls. The icon is given as raw bytes or as a WPF
 * ImageSource, and WithSubmenu switches to a builder for child items.
 */
using System.Windows.Media;

namespace Welletec.Pilot.SDK.Menu
{
    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(string header);
        IMenuItemBuilder WithIcon(byte[] icon);
        IMenuItemBuilder WithIcon(ImageSource icon);
        IMenuItemBuilder WithIsEnabled(bool value);
        IMenuBuilder WithSubmenu();
    }
}
