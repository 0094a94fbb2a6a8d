/*
 * Adds a checked state to the button wrapper for toggle buttons. It keeps its own reference to the
 * host builder typed as a toggle builder, because the base class holds it only as a plain button
 * builder.
 */
using System;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    public class PluginToolbarToggleButtonItemBuilder : PluginToolbarButtonItemBuilder, IToolbarToggleButtonItemBuilder
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IToolbarToggleButtonItemBuilder _builder;

        public PluginToolbarToggleButtonItemBuilder(Welletec.Pilot.VisualElements.Tools.IToolbarToggleButtonItemBuilder builder, Microsoft.Practices.Prism.Commands.DelegateCommand<Object> command)
            : base(builder, command)
        {
            _builder = builder;
        }

        public IToolbarToggleButtonItemBuilder WithIsChecked(bool value)
        {
            _builder.WithIsChecked(value);
            return this;
        }
    }
}
