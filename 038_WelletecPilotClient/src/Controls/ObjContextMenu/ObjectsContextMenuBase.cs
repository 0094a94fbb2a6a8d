/*
 * Base for context menus built over a selection model. The constructor rejects a null model,
 * extensions observer or context with ArgumentNullException, so derived classes can use the three
 * fields without their own null checks. Each subclass fills the supplied builder in BuildMenu.
 */
using System;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    public abstract class ObjectsContextMenuBase
    {
        protected readonly IContextMenuModel _model;
        protected readonly IExtensionsObserver _extentions;
        protected readonly IContextWrapper _context;

        protected ObjectsContextMenuBase(IContextMenuModel model,
           IExtensionsObserver extentions, IContextWrapper context)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (extentions == null) throw new ArgumentNullException(nameof(extentions));
            if (context == null) throw new ArgumentNullException(nameof(context));

            _model = model;
            _extentions = extentions;
            _context = context;
        }

        /// <summary>
        /// Called with the builder to fill, while the fields set at construction supply the
        /// selection and the plugins.
        /// </summary>
        public abstract void BuildMenu(IContextMenuBuilder menuBuilder);
    }
}
