/*
 * Adds the report list's toolbar items through one fluent builder chain, in a fixed order that
 * puts a separator after the create and add-report entries. It adds nothing when no parent is
 * current or when any selected node is null.
 */
using System.Linq;
using Welletec.Pilot.Client.Controls.ListView;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ReportExplorer
{
    class ReportObjectListToolbarFiller : IObjectListToolbarFiller
    {
        public void Fill(IToolbarBuilder builder, Controls.ObjContextMenu.IObjectListMenuModel vm, IProjectionsRepository repository,
            ITaskTypesService taskTypesService)
        {
            if (vm.CurrentParent == null)
                return;

            // A single null entry in the selection is enough to leave the toolbar empty, so the
            // extension methods below never receive a null node.
            if (vm.SelectedNodesCore.Any(x => x == null))
                return;

            builder
                .WithCreateSubmenu(vm, repository)
                .WithOpenReportFile(vm)
                .AddSeparator()
                .WithSortSubMenu(vm)
                .WithSendSubmenu(vm)
                .WithShowSharingSettings(vm)
                .WithCut(vm)
                .WithPasteCommands(vm)
                .WithDelete(vm, "")
                .WithShowProperties(vm);
        }
    }
}
