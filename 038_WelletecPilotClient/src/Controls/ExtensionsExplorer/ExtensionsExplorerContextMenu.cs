/*
 * Builds the alive-objects menu from the base items, followed by a separator and a replace-file
 * item gated on a selection. That item passes the selected item as its command parameter.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// The objects menu of the extensions explorer, with the selected extension's package
    /// replacement; no extension adds items to it.
    /// </summary>
    internal class ExtensionsExplorerContextMenu : ObjectsContextMenu
    {
        private readonly IExtensionsExplorerContextMenuModel _extensionsModel;

        public ExtensionsExplorerContextMenu(IExtensionsExplorerContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
            // Kept with its own type so the replace command and the selection are reachable; the
            // base receives the same object.
            _extensionsModel = model;
        }

        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            // The base items come first, so the replace item always ends the menu.
            base.BuildAliveObjectsContextMenu(menu);
            menu.Separator()
                .WithCustomMenu(_extensionsModel.SelectedItem != null, "miReplaceExtensionFile",
                    Resources.ReplaceExtensionFileCommandCaption, _extensionsModel.ReplaceFileCommand, _extensionsModel.SelectedItem);
        }

        /// <summary>
        /// The empty body replaces the base's extension step entirely.
        /// </summary>
        protected override void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {
        }
    }
}
