/*
 * Adapts the SDK menu item builder interface to the viewer's context menu builder. Each call is
 * passed on to the wrapped builder and returns this instance for chaining. The menu and context
 * are kept only so that submenus receive them.
 */
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.BimViewer.Controls.Tools.PluginContextMenu
{
    public class PluginContextMenuItemBuilder<TMenuContext> : IMenuItemBuilder
    {
        private readonly IContextMenuItemBuilder _builder;
        private readonly IMenu<TMenuContext> _menu;
        private readonly TMenuContext _context;

        public PluginContextMenuItemBuilder(IContextMenuItemBuilder builder, IMenu<TMenuContext> menu, TMenuContext context)
        {
            _builder = builder;
            _menu = menu;
            _context = context;
        }

        public IMenuItemBuilder WithHeader(string header)
        {
            _builder.WithHeader(header);
            return this;
        }

        /// <summary>
        /// A null icon is ignored, leaving any earlier icon in place. Byte arrays are turned into
        /// an image through ByteImageConverter before they are set.
        /// </summary>
        public IMenuItemBuilder WithIcon(byte[] icon)
        {
            if (icon == null)
            {
                return this;
            }

            _builder.WithIcon(ByteImageConverter.Convert(icon));
            return this;
        }

        public IMenuItemBuilder WithIcon(ImageSource icon)
        {
            if (icon == null)
            {
                return this;
            }

            _builder.WithIcon(icon);
            return this;
        }

        public IMenuItemBuilder WithIsEnabled(bool value)
        {
            _builder.WithIsEnabled(value);
            return this;
        }

        /// <summary>
        /// Creates a submenu on the wrapped builder and wraps it with the same menu and context, so
        /// nested items are handled the same way as top-level ones.
        /// </summary>
        public IMenuBuilder WithSubmenu()
        {
            return new PluginContextMenuBuilder<TMenuContext>(_builder.CreateSubMenu(), _menu, _context);
        }
    }
}
