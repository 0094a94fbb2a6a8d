/*
 * Builds the object explorer dialog's context menu for live objects by overriding one build step
 * of the shared objects context menu. The constructor only hands its dependencies to the base.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.ObjectsExplorer
{
    class ObjectsExplorerContextMenu : ObjectsContextMenu
    {
        public ObjectsExplorerContextMenu(IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
        }

        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            // Each call appends to the same fluent builder, so the call order is the order of
            // entries on screen. The Separator calls split create, sort, sharing and notification
            // items from clipboard, paste, delete and navigation groups.
            MenuItemsProvider
                .WithCreateSubmenu(menu)
                .WithSortableObjectNodeSortSubmenu()
                .WithDiscartSent()
                .WithSharingSettings()
                .WithNotificationOptions()
                .Separator()
                .WithCopyId()
                .WithCut()
                .WithCopy()
                .Separator()
                .WithPaste()
                .WithPasteAsShortcut()
                .Separator()
                .WithDelete()
                .Separator()
                .WithNavigate()
                .WithProperties();
        }
    }
}
