/*
 * Plugin-facing fluent wrapper over a host toolbar button builder. Header, icon, enabled state and
 * caption visibility go straight to the host builder, while the hint is stored on the command that
 * PluginToolbarBuilder created for this item. Every method returns the same instance so calls can
 * be chained.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    public class PluginToolbarButtonItemBuilder : IToolbarButtonItemBuilder
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IToolbarButtonItemBuilder _builder;
        private readonly Microsoft.Practices.Prism.Commands.DelegateCommand<Object> _command;

        public PluginToolbarButtonItemBuilder(Welletec.Pilot.VisualElements.Tools.IToolbarButtonItemBuilder builder, Microsoft.Practices.Prism.Commands.DelegateCommand<Object> command)
        {
            _builder = builder;
            _command = command;
        }

        public IToolbarButtonItemBuilder WithHeader(string header)
        {
            _builder.WithHeader(header);
            return this;
        }

        /// <summary>
        /// A null array is passed on as a null ImageSource instead of being converted.
        /// </summary>
        public IToolbarButtonItemBuilder WithIcon(byte[] svgIcon)
        {
            ImageSource icon = null;
            if (svgIcon != null)
            {
                icon = Welletec.Pilot.VisualElements.Tools.ByteImageConverter.Convert(svgIcon);
            }
            return WithIcon(icon);
        }

        public IToolbarButtonItemBuilder WithIcon(ImageSource icon)
        {
            _builder.WithIcon(icon);
            return this;
        }

        public IToolbarButtonItemBuilder WithIsEnabled(bool value)
        {
            _builder.WithIsEnabled(value);
            return this;
        }

        /// <summary>
        /// The SDK's ShowHeader setting maps to the host's ShowCaption.
        /// </summary>
        public IToolbarButtonItemBuilder WithShowHeader(bool value)
        {
            _builder.WithShowCaption(value);
            return this;
        }

        public IToolbarButtonItemBuilder WithHint(string hint)
        {
            // The hint is set on the command, not on the host builder, so every user of that
            // command sees it.
            _command.Hint = hint;
            return this;
        }

        public void Dispose()
        {
        }
    }
}
