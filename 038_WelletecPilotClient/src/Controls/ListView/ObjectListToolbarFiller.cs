/*
 * Builds the object list toolbar from the current selection. Deleted objects get recycle-bin
 * commands, and living objects get the full command set, which subclasses can override. A
 * selection that passes neither helper check adds no commands. Afterwards a trailing separator is
 * trimmed, and a toolbar that would be empty gets a single disabled placeholder.
 */
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.ListView
{
    class ObjectListToolbarFiller : IObjectListToolbarFiller
    {
        public void Fill(IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository,
            ITaskTypesService taskTypesService)
        {
            if (SelectedItemsHelper.AllObjectsDeleted(vm.SelectedNodes))
            {
                BuildRecycleBinToolbar(builder, vm);
            }

            if (SelectedItemsHelper.AllObjectsAlive(vm.SelectedNodes))
            {
                BuildAliveObjectsToolbar(builder, vm, repository, taskTypesService);
            }

            // Removes one separator left as the last item, for example when every command after it
            // added nothing, so the toolbar does not end in a divider.
            if (builder.ItemNames.Any() && builder.ItemNames.Last() == ToolbarSeparator.DefaultName)
            {
                builder.RemoveItemAt(builder.Count - 1);
            }

            // Adds a disabled button with a blank header when nothing was added, so the toolbar is
            // never empty.
            if (!builder.ItemNames.Any())
            {
                builder.AddButtonItem("empty").WithHeader(" ").WithIsEnabled(false);
            }
        }

        /// <summary>
        /// Lays out three separated groups: restore and cut, delete with its recycle-bin caption,
        /// then sharing and properties.
        /// </summary>
        private void BuildRecycleBinToolbar(IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            builder
                .WithRestoreToOriginalLocation(vm)
                .WithCut(vm)
                .AddSeparator()
                .WithDelete(vm, Resources.DeleteFormRecycleBinCommandCaption)
                .AddSeparator()
                .WithShowSharingSettings(vm)
                .WithShowProperties(vm);
        }

        /// <summary>
        /// Returns without adding anything when there is no current parent, when any selected node
        /// is null, or when a recycle-bin node is selected.
        /// </summary>
        protected virtual void BuildAliveObjectsToolbar(IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository, ITaskTypesService taskTypesService)
        {
            if (vm.CurrentParent == null) return;

            if (vm.SelectedNodesCore.Any(x => x == null)) return;

            if (vm.SelectedNodesCore.OfType<RecycleBinViewModel>().Any()) return;

            // The import button is added only when the model reports IsEnterprise or IsBim.
            if (vm.IsEnterprise() || vm.IsBim())
            {
                builder.AddButtonItem("miImport").WithCommand(vm.ImportProjectCommand)
                    .WithIcon(Theme.Icons.Instance.ImportIcon);
            }

            // Items appear in chain order. Delete here gets an empty caption, unlike the
            // recycle-bin variant. Plugin items come last, each built with the selection wrapped
            // in an ObjectsViewContext.
            builder
                .AddSeparator()
                .WithCreateSubmenu(vm, repository)
                .WithShowFilesOnDisk(vm)
                .WithSortSubMenu(vm)
                .WithDocumentExplorerFilterCommands(vm)
                .WithPasteCommands(vm)
                .AddSeparator()
                .WithShowProperties(vm)
                .WithRegister(vm)
                .WithShowSourceFileCommands(vm)
                .WithShowSelectedFilesOnDisk(vm)
                .WithAttachToTaskCommands(vm, taskTypesService)
                .WithBuildReportCommands(vm)
                .WithShowSharingSettings(vm)
                .WithNotificationOptions(vm, repository)
                .WithAddToFavorites(vm)
                .WithBatchPrinting(vm)
                .WithSendSubmenu(vm)
                .WithOpenWithSubmenu(vm)
                .WithCompareWith(vm)
                .WithUpdateBarcodeLabels(vm)
                .WithExport(vm)
                .WithFreezing(vm)
                .WithAssignStateToVersion(vm, repository)
                .WithCopy(vm)
                .WithCut(vm)
                .WithDelete(vm, "")
                .AskPluginsForItems(vm, (selectedDataObjects, isContext, shortcuts) =>
                    new ObjectsViewContext(selectedDataObjects, isContext, shortcuts));
        }
    }
}
