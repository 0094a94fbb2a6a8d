/*
 * Builds the recycle bin's context menu. Items are added only when every selected node is non-null
 * and all selected objects are deleted. The menu then offers discard,
 * restore-to-original-location, restore, delete, sharing-settings and navigate entries.
 */
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RecycleBinContextMenu : ObjectsContextMenuBase
    {
        private readonly IRecycleBinContextMenuModel _recycleBinModel;

        public RecycleBinContextMenu(IRecycleBinContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context)
            : base(model, extentions, context)
        {
            _recycleBinModel = model;
        }

        public override void BuildMenu(IContextMenuBuilder menuBuilder)
        {
            var selectedNodes = _model.SelectedNodes;

            var bc = new ObjectsMenuBuildingContext(_model, menuBuilder, _context);

            // A null entry in the selection ends the build with nothing added, and so does any
            // selected object that is not deleted.
            if (selectedNodes.Any(x => x == null))
            {
                return;
            }

            if (!SelectedItemsHelper.AllObjectsDeleted(selectedNodes))
            {
                return;
            }

            bc.WithDiscartSent();
            bc.WithRestoreToOriginalLocation();

            // Restore and Delete receive the whole current selection as their parameter, so each
            // acts on all selected nodes at once.
            bc.AddItem("miRestore").WithCommand(_recycleBinModel.RestoreCommand).WithCommandParameter(bc.Model.SelectedNodes);
            bc.AddItem("miDelete").WithCommand(_recycleBinModel.DeleteCommand).WithCommandParameter(bc.Model.SelectedNodes);
            bc.Separator().WithSharingSettings().WithNavigate();
        }
    }
}
