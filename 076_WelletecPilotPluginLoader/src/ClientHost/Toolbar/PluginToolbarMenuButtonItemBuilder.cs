/*
 * Extends the button wrapper for menu buttons, keeping the host menu builder, the toolbar and the
 * context so a submenu can be built on request. WithMenu stores a handler and subscribes to the
 * host's SubmenuRequested event. Each request creates a nested PluginToolbarBuilder over the
 * builder carried by the event, lets the handler fill it, and disposes it once the handler
 * returns.
 */
using System;
using Welletec.Pilot.SDK.Toolbar;

namespace Welletec.Pilot.PluginLoader.ClientHost.Toolbar
{
    public class PluginToolbarMenuButtonItemBuilder<TToolbarContext> : PluginToolbarButtonItemBuilder, IToolbarMenuButtonItemBuilder
    {
        private readonly Welletec.Pilot.VisualElements.Tools.IToolbarMenuButtonItemBuilder _builder;
        private readonly IToolbar<TToolbarContext> _toolbar;
        private IToolbarItemSubmenuHandler _itemSubmenuHandler;
        private readonly TToolbarContext _toolbarContext;

        public PluginToolbarMenuButtonItemBuilder(Welletec.Pilot.VisualElements.Tools.IToolbarMenuButtonItemBuilder builder, IToolbar<TToolbarContext> toolbar, TToolbarContext toolbarContext, Microsoft.Practices.Prism.Commands.DelegateCommand<Object> command)
            : base(builder, command)
        {
            _builder = builder;
            _toolbar = toolbar;
            _toolbarContext = toolbarContext;
        }

        public IToolbarMenuButtonItemBuilder WithMenu(IToolbarItemSubmenuHandler itemSubmenuHandler)
        {
            // A later WithMenu replaces the stored handler but subscribes again, so the latest
            // handler runs once for every subscription made.
            _itemSubmenuHandler = itemSubmenuHandler;
            _builder.SubmenuRequested += BuilderOnSubmenuRequested;
            return this;
        }

        private void BuilderOnSubmenuRequested(object sender, Welletec.Pilot.VisualElements.Tools.SubmenuRequestedEventArgs e)
        {
            using (var pluginToolbarBuilder = new PluginToolbarBuilder<TToolbarContext>(e.Builder, _toolbar, _toolbarContext))
                _itemSubmenuHandler.OnSubmenuRequested(pluginToolbarBuilder);
        }
    }
}
