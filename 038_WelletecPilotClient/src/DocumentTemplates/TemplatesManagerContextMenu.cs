/*
 * Context menus for the templates manager, narrowed from the general objects menu. Each menu is
 * built by nesting MenuItemsProvider calls: the innermost call is evaluated first, and its result
 * is passed outward to the next.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using ClientCoreResources = Welletec.Pilot.ClientCore.Properties.Resources;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class TemplatesManagerContextMenu : ObjectsContextMenu
    {
        public TemplatesManagerContextMenu(IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
        }

        /// <summary>
        /// For a live object, evaluation starts at WithCreateSubmenu and runs outward through the
        /// sort submenu, WithDiscartSent and sharing settings, then puts separators between the
        /// cut, paste, delete and properties steps.
        /// </summary>
        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu) =>
            MenuItemsProvider.WithProperties(
                MenuItemsProvider.Separator(
                    MenuItemsProvider.WithDelete(
                        MenuItemsProvider.Separator(
                            MenuItemsProvider.WithPaste(
                                MenuItemsProvider.Separator(
                                    MenuItemsProvider.WithCut(
                                        MenuItemsProvider.Separator(
                                            MenuItemsProvider.WithSharingSettings(
                                                MenuItemsProvider.WithDiscartSent(
                                                    MenuItemsProvider.WithSortableObjectNodeSortSubmenu(
                                                        MenuItemsProvider.WithCreateSubmenu(menu))))))))))));

        /// <summary>
        /// The root menu passes a root-specific caption to the create submenu and the
        /// MenuSharingSettings resource as Separator's second argument. It offers paste but no cut,
        /// delete or properties.
        /// </summary>
        protected override void BuildRootNodeContextMenu(ObjectsMenuBuildingContext menu) =>
            MenuItemsProvider.WithPaste(
            MenuItemsProvider.Separator(
                MenuItemsProvider.WithSharingSettings(
                    MenuItemsProvider.WithDiscartSent(
                        MenuItemsProvider.WithSortableObjectNodeSortSubmenu(
                            MenuItemsProvider.WithCreateSubmenu(menu, Resources.CreateInTheRoot))),
                    ClientCoreResources.MenuSharingSettings)));

        /// <summary>
        /// Left empty, so no extension items are added to these menus.
        /// </summary>
        protected override void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {
        }
    }
}
