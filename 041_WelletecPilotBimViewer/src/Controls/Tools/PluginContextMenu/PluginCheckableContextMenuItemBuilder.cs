/*
 * Adds checked-state support to the plugin menu item builder by holding the checkable menu builder
 * it was given and passing calls on to it.
 */
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.BimViewer.Controls.Tools.PluginContextMenu
{
    public class PluginCheckableContextMenuItemBuilder<TMenuContext> : PluginContextMenuItemBuilder<TMenuContext>, ICheckableMenuItemBuilder
    {
        private readonly IContextMenuCheckableItemBuilder _builder;

        public PluginCheckableContextMenuItemBuilder(IContextMenuCheckableItemBuilder builder, IMenu<TMenuContext> menu, TMenuContext context) : base(builder, menu, context)
        {
            _builder = builder;
        }

        /// <summary>
        /// Forwards the flag to the checkable builder and returns this instance so calls can be
        /// chained.
        /// </summary>
        public ICheckableMenuItemBuilder WithIsChecked(bool value)
        {
            _builder.WithIsChecked(value);
            return this;
        }
    }
}
