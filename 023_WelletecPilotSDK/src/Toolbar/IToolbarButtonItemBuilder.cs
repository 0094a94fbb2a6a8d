/*
 * Fluent settings for a toolbar button: each With method returns the builder so calls can be
 * chained. The icon may be given as SVG bytes or as a WPF ImageSource.
 */
using System;
using System.Windows.Media;

namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbarButtonItemBuilder : IDisposable
    {
        IToolbarButtonItemBuilder WithHeader(string header);
        IToolbarButtonItemBuilder WithIcon(byte[] svgIcon);
        IToolbarButtonItemBuilder WithIcon(ImageSource icon);
        IToolbarButtonItemBuilder WithIsEnabled(bool value);
        IToolbarButtonItemBuilder WithShowHeader(bool value);
        IToolbarButtonItemBuilder WithHint(string hint);
    }
}
