/*
 * Customizes the objects context menu by overriding its two build hooks: one appends a fixed
 * sequence of items for alive objects, and the other adds nothing for extension objects.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;
using static Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItemsProvider;

namespace Welletec.Pilot.Client.Dialogs.ReferenceBook
{
    internal class ReferenceBookViewContextMenu : ObjectsContextMenu
    {
        public ReferenceBookViewContextMenu(IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
        }

        /// <summary>
        /// Items appear in call order, and each Separator call puts cut, paste, delete, navigate
        /// and properties into their own groups below the create, sort, discard and sharing
        /// entries.
        /// </summary>
        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu.WithCreateSubmenu();
            menu.WithSortableObjectNodeSortSubmenu();
            menu.WithDiscartSent();
            menu.WithSharingSettings();
            menu.Separator();
            menu.WithCut();
            menu.Separator();
            menu.WithPaste();
            menu.Separator();
            menu.WithDelete();
            menu.Separator();
            menu.WithNavigate();
            menu.Separator();
            menu.WithProperties();
        }

        /// <summary>
        /// Overrides the base hook without calling it, so this method itself contributes no
        /// extension items.
        /// </summary>
        protected override void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {
        }
    }
}
