/*
 * Chooses and fills the context menu for the objects selected in a view. BuildMenu inspects the
 * selection held by the model and returns early for cases that get no menu. Otherwise it picks one
 * virtual layout method for root nodes, live objects, live favorites or deleted objects. Each
 * layout adds items through a fluent chain on an ObjectsMenuBuildingContext that wraps the
 * supplied builder. For the root and live cases, plugin menus are then built into the same menu,
 * first through the IMenu<ObjectsViewContext> API and then through the legacy IObjectContextMenu
 * API.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using MenuHostItem = Welletec.Pilot.PluginLoader.ClientHost.MenuHostItem;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    public class ObjectsContextMenu : ObjectsContextMenuBase
    {
        public ObjectsContextMenu(IContextMenuModel model,
           IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
        }

        public override void BuildMenu(IContextMenuBuilder menuBuilder)
        {
            var selectedNodes = _model.SelectedNodes;
            var menu = new ObjectsMenuBuildingContext(_model, menuBuilder, _context);

            // Only list models carry CurrentParent; for other model kinds the cast yields null and
            // this check is skipped, while an object list with no current parent gets no items at
            // all.
            var listModel = _model as IObjectListMenuModel;

            if (listModel != null && listModel.CurrentParent == null)
                return;

            // A null entry anywhere in the selection cancels the whole menu, which also keeps null
            // nodes away from the IsRootNode calls below.
            if (selectedNodes.Any(x => x == null)) return;

            // One available-for-me node is enough to suppress the menu, even when other nodes are
            // mixed in.
            if (selectedNodes.OfType<AvailableForMeNodeViewModel>().Any()) return;

            // This check stands apart from the chain that follows, so a recycle-bin selection gets
            // the sort submenu and is then still tested against the branches below.
            if (selectedNodes.OfType<RecycleBinViewModel>().Any())
            {
                menu.WithSortableItemsSortSubMenu();
            }

            // A favorites root gets only the sort submenu and no plugin menus.
            if (selectedNodes.OfType<FavoritesRootNodeViewModel>().Any())
            {
                menu.WithSortableItemsSortSubMenu();
            }

            else if (selectedNodes.Any(x => x.IsRootNode()))
            {   // rootnode can only be one
                // Returning here leaves the menu without items when a root node is selected
                // together with anything else.
                if (selectedNodes.Length > 1) return;
                // rootnode
                BuildRootNodeContextMenu(menu);
                BuildExtensionObjectsContextMenu(menu, _extentions);
            }

            else if (SelectedItemsHelper.AllObjectsAlive(selectedNodes))
            {
                // A single favorites node gives the whole live selection the favorites layout.
                if (selectedNodes.OfType<FavoritesNodeViewModel>().Any())
                {
                    // This layout matches the plain live layout item for item, except that
                    // removing from favorites takes the place of adding to favorites.
                    BuildAliveFavoriteObjectsContextMenu(menu);
                }
                else
                {
                    BuildAliveObjectsContextMenu(menu);
                }
                BuildExtensionObjectsContextMenu(menu, _extentions);
            }
            else if (SelectedItemsHelper.AllObjectsDeleted(selectedNodes))
            {
                // Deleted selections get no plugin menus.
                BuildDeletedObjectsContextMenu(menu);
            }
            else
            {
                // Reached when neither helper accepts the whole selection; the base version adds
                // nothing but can be overridden.
                BuildNotContextMenu(menu);
            }
        }

        /// <summary>
        /// The order of the fluent calls is the order of the items in the menu, and Separator calls
        /// split them into groups. Here the create submenu is given the create-in-root caption.
        /// </summary>
        protected virtual void BuildRootNodeContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu.WithCreateSubmenu(Client.Properties.Resources.CreateInTheRoot)
                .WithSortableObjectNodeSortSubmenu()
                .WithDiscartSent()
                .Separator()
                .WithSharingSettings()
                .Separator()
                .WithCopyId()
                .Separator()
                .WithPaste()
                .WithPasteAsShortcut();
        }

        protected virtual void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu.WithCreateSubmenu()
                .WithSortableObjectNodeSortSubmenu()
                .WithRegister()
                .WithShowMountedFiles()
                .WithSourceFileManagement()
                .Separator()
                .WithAttachTo()
                .WithBuildReport()
                .WithDiscartSent()
                .Separator()
                .WithSharingSettings()
                .WithNotificationOptions()
                .WithAddToFavorites()
                .WithBatchPrinting()
                .WithCompareWith()
                .WithUpdateBarcodeLabels()
                .WithProjectExport()
                .WithSendSubmenu()
                .Separator()
                .WithFreezing()
                .Separator()
                .WithCopyId()
                .WithCut()
                .WithCopy()
                .WithCopyFilePath()
                .Separator()
                .WithPaste()
                .WithPasteAsShortcut()
                .Separator()
                .WithDelete()
                .Separator()
                .WithNavigate()
                .WithProperties();
        }

        protected virtual void BuildAliveFavoriteObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu.WithCreateSubmenu()
                .WithSortableObjectNodeSortSubmenu()
                .WithRegister()
                .WithShowMountedFiles()
                .WithSourceFileManagement()
                .Separator()
                .WithAttachTo()
                .WithBuildReport()
                .WithDiscartSent()
                .Separator()
                .WithSharingSettings()
                .WithNotificationOptions()
                .WithDeleteFromFavorites()
                .WithBatchPrinting()
                .WithCompareWith()
                .WithUpdateBarcodeLabels()
                .WithProjectExport()
                .WithSendSubmenu()
                .Separator()
                .WithFreezing()
                .Separator()
                .WithCopyId()
                .WithCut()
                .WithCopy()
                .WithCopyFilePath()
                .Separator()
                .WithPaste()
                .WithPasteAsShortcut()
                .Separator()
                .WithDelete()
                .Separator()
                .WithNavigate()
                .WithProperties();
        }

        /// <summary>
        /// Unlike the live layouts, which call WithDelete with no argument, this one passes the
        /// recycle-bin caption to the delete command.
        /// </summary>
        protected virtual void BuildDeletedObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu.WithDiscartSent()
                .WithRestoreToOriginalLocation()
                .WithCut()
                .Separator()
                .WithDelete(Client.Properties.Resources.DeleteFormRecycleBinCommandCaption)
                .Separator()
                .WithSharingSettings()
                .WithProperties();
        }


        protected virtual void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extensions)
        {
            // ToArray takes one snapshot of the registered plugin menus, so the Any check and the
            // loop see the same set.
            var items = extensions.GetService<IMenu<ObjectsViewContext>>().ToArray();
            if (items.Any())
            {
                // Selection data is gathered once, and a single ObjectsViewContext is shared by
                // every plugin in the loop.
                var isSubItemsVisible = menu.Model.IsSubItemsVisible;
                var storageItems = ObjectsViewModel.GetSelectedStorageItem(menu.Model.SelectedNodes);
                var shortCuts = ObjectsViewModel.GetSelectedShortCuts(menu.Model.SelectedNodes);
                // A null result becomes an empty array; otherwise Select is deferred, so
                // DataObjects.Create runs each time a plugin enumerates the sequence, not here.
                var objects = (storageItems == null)
                    ? Array.Empty<PluginDataObject>()
                    : storageItems.Select(DataObjects.Create);
                var links = (shortCuts == null)
                    ? Array.Empty<PluginDataObject>()
                    : shortCuts.Select(DataObjects.Create);
                var context = new ObjectsViewContext(objects, isSubItemsVisible, links);
                foreach (var item in items)
                {
                    // Each plugin gets its own builder bound to the same menu, disposed as soon as
                    // that plugin's Build returns.
                    using (var builder = new PluginMenuBuilder<ObjectsViewContext>(menu, item, context))
                    {
                        item.Build(builder, context);
                    }
                }
            }

            // The legacy API runs after the new one, whether or not any new-style plugins exist.
            BuildExtensionObjectsContextMenu_old(menu, extensions);
        }

        protected virtual void BuildNotContextMenu(ObjectsMenuBuildingContext menu)
        {
        }

        #region support of old plugin context menu api

        private void BuildExtensionObjectsContextMenu_old(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {
            foreach (var item in extentions.GetService<IObjectContextMenu>().ToList())
            {
                var isSubItemsVisible = menu.Model.IsSubItemsVisible;
                // As in the new API, a null result from GetSelectedStorageItem becomes an empty
                // list. The list is rebuilt for each legacy plugin.
                var storageItems = ObjectsViewModel.GetSelectedStorageItem(menu.Model.SelectedNodes);
                // ToList materializes the objects, so DataObjects.Create runs once per node for
                // each legacy plugin before it builds.
                var items = ((storageItems == null)
                    ? Array.Empty<PluginDataObject>()
                    : storageItems.Select(n => DataObjects.Create(n)))
                    .ToList();

                using (var menuHost = new MenuHostItem(menu, item))
                {
                    item.BuildContextMenu(menuHost, items, isSubItemsVisible);
                }
            }

        }

        #endregion
    }
}
