/*
 * Wraps a visual-elements toggle button builder so SDK callers can set its checked state, with
 * shared button settings handled by the base builder.
 */
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    public class PluginToolbarToogleButtonItemBuilder : PluginToolbarButtonItemBuilder, Welletec.Pilot.SDK.Toolbar.IToolbarToggleButtonItemBuilder
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IToolbarToggleButtonItemBuilder _builder;

        public PluginToolbarToogleButtonItemBuilder(Welletec.Pilot.VisualElements.Tools.IToolbarToggleButtonItemBuilder builder, DelegateCommand<object> command)
            : base(builder, command)
        {
            _builder = builder;
        }

        public Welletec.Pilot.SDK.Toolbar.IToolbarToggleButtonItemBuilder WithIsChecked(bool value)
        {
            _builder.WithIsChecked(value);
            // Returns this adapter, not the wrapped builder's result, so calls keep chaining
            // through the SDK interface.
            return this;
        }
    }
}
