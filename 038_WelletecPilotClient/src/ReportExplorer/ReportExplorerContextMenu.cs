/*
 * Builds the report explorer's right-click menus on top of the shared objects menu: one layout for
 * items in the list and a shorter one for the root node, with no extension items in either. The
 * entry for adding a report from disk appears only when nothing is selected, and it runs the
 * open-file command of the report model.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;
using ClientCoreResources = Welletec.Pilot.ClientCore.Properties.Resources;

namespace Welletec.Pilot.Client.ReportExplorer
{
    internal class ReportExplorerContextMenu : ObjectsContextMenu
    {
        /// <summary>
        /// Same instance that is passed to the base class, kept under its report-specific interface
        /// so the open-file command and the selection can be reached.
        /// </summary>
        private readonly IReportExplorerContextMenuModel _reportExplorerModel;

        public ReportExplorerContextMenu(IReportExplorerContextMenuModel model, IExtensionsObserver extentions, IContextWrapper context) : base(model, extentions, context)
        {
            _reportExplorerModel = model;
        }

        /// <summary>
        /// Unlike the root menu, this one also offers sending, cutting, deleting and properties.
        /// </summary>
        protected override void BuildAliveObjectsContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu
                .WithCreateSubmenu()
                .WithCustomMenu(CanShowOpenFile, "miOpenReportFile",
                    Resources.AddReportFromDiskCommandCaption, _reportExplorerModel.OpenReportFileCommand)
                .Separator()
                .WithSortableObjectNodeSortSubmenu()
                .WithSendReportSubmenu()
                .WithDiscartSent()
                .WithSharingSettings()
                .Separator()
                .WithCut()
                .Separator()
                .WithPaste()
                .Separator()
                .WithDelete()
                .Separator()
                .WithProperties();
        }

        protected override void BuildRootNodeContextMenu(ObjectsMenuBuildingContext menu)
        {
            menu
                .WithCreateSubmenu(Resources.CreateInTheRoot)
                .WithCustomMenu(CanShowOpenFile, "miOpenReportFile",
                    Resources.AddReportFromDiskCommandCaption, _reportExplorerModel.OpenReportFileCommand)
                .Separator()
                .WithSortableObjectNodeSortSubmenu()
                .WithDiscartSent()
                .WithSharingSettings(ClientCoreResources.MenuSharingSettings)
                .Separator()
                .WithPaste();
        }
        
        /// <summary>
        /// Left empty so that no extension-provided items are appended to these menus.
        /// </summary>
        protected override void BuildExtensionObjectsContextMenu(ObjectsMenuBuildingContext menu, IExtensionsObserver extentions)
        {          
        }

        /// <summary>
        /// Passed to WithCustomMenu as a value, not as a delegate, so it is read once each time a
        /// menu is built.
        /// </summary>
        private bool CanShowOpenFile => _reportExplorerModel.SelectedItem == null;
    }
}
