/*
 * Builds the right-click menus for the task template explorer, picking the item set by what was
 * clicked. Alive objects get cut, paste, delete and properties on top of creation, sorting and
 * sharing. The root node gets only creation, sorting, sharing and paste, and extension objects get
 * nothing. Each menu is built from nested MenuItemsProvider calls, so the innermost WithCreateType
 * runs first and each outer call receives its result.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.TemplatesManagement
{
    class TaskTemplatesExplorerContextMenu : ObjectsContextMenu
    {

        public TaskTemplatesExplorerContextMenu (IContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
        }

        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            // The create item uses the repository type looked up by the fixed name below and is
            // labelled with the CreateTaskTemplateFolder resource. Sharing settings and properties
            // receive null here, whereas the root menu passes a sharing label.
            MenuItemsProvider
                .WithProperties(MenuItemsProvider.Separator(MenuItemsProvider
                    .WithDelete(MenuItemsProvider.Separator(MenuItemsProvider
                        .WithPaste(MenuItemsProvider.Separator(MenuItemsProvider
                            .WithCut(MenuItemsProvider.Separator(MenuItemsProvider
                                .WithSharingSettings(MenuItemsProvider.WithDiscartSent(MenuItemsProvider.WithSortableItemsSortSubMenu(MenuItemsProvider
                                    .WithCreateType(menu, menu,
                                        _context.GetRepository()
                                            .GetType("Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"),
                                        LocalizationResources.CreateTaskTemplateFolder))), null)))))), null)));
        }

        protected override void BuildRootNodeContextMenu(ObjectsMenuBuildingContext menu)
        {
            MenuItemsProvider
                .WithPaste(MenuItemsProvider.Separator(MenuItemsProvider
                    .WithSharingSettings(MenuItemsProvider.WithDiscartSent(MenuItemsProvider.WithSortableItemsSortSubMenu(MenuItemsProvider
                        .WithCreateType(menu, menu,
                            _context.GetRepository()
                                .GetType("Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"),
                            LocalizationResources.CreateTaskTemplateFolder))),
                            LocalizationResources.MenuSharingSettings)));
        }

        /// <summary>
        /// Left empty, so extension objects in this explorer get no menu items.
        /// </summary>
        protected override void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {
        }
    }
}
