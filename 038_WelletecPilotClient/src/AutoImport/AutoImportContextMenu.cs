/*
 * Supplies the right-click menu for objects in the auto-import list by overriding how the base
 * menu is built for live objects. The override adds a fixed set of entries: create, sort, sharing,
 * notifications, clipboard, delete, navigation and properties.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.AutoImport
{
    class AutoImportContextMenu : ObjectsContextMenu
    {        
        public AutoImportContextMenu(IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context) : base(model, extentions, context)
        {
        }

        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            // Entries appear in the order the calls are chained, and Separator calls split them
            // into groups, so moving a call moves its entry in the menu.
            menu.WithCreateSubmenu()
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
