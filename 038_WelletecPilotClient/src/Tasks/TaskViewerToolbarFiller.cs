/*
 * Fills the task viewer toolbar in a fixed order. The create, sort and group commands come first,
 * then the template manager button and a separator. After that come the state transitions valid
 * for all selected tasks, the copy command, and finally the buttons of toolbar plugin extensions.
 * A trailing separator is then removed.
 */
using System.Linq;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;

namespace Welletec.Pilot.Client.Tasks
{
    internal static class TaskViewerToolbarFiller
    {
        public static void Fill(IToolbarBuilder builder, ITaskViewerViewModel vm)
        {
            LinkedTasksListToolbarFiller.AddCreateCommand(builder, vm);
            LinkedTasksListToolbarFiller.AddSortCommand(builder, vm);
            LinkedTasksListToolbarFiller.AddGroupCommand(builder, vm);
            builder.AddButtonItem("tbiTaskTemplatesManager").WithCommand(vm.ShowTaskTemplatesManagementViewCommand).WithShowCaption(false);
            builder.AddSeparator();
            
            var transitionCommandsBuilder = new TaskTransitionCommandsBuilder();
            // No separator is requested here because one was just added above.
            transitionCommandsBuilder.AddTransitionItems(builder, vm, false);

            LinkedTasksListToolbarFiller.AddCopyCommand(builder, vm);

            var service = vm.ExtensionsObserver.GetService<IToolbar<TasksViewContext2>>();
            foreach (var extension in service)
            {
                // Each extension gets a new TasksViewContext2 built from a fresh list of data
                // objects for the selection.
                var taskViewContext = new TasksViewContext2(vm.SelectedNodes
                    .Select(n => DataObjects.Create(n.StorageItem)).ToList());
                using (var toolbarBuilder = new PluginToolbarBuilder<TasksViewContext2>(builder, extension, taskViewContext))
                {
                    extension.Build(toolbarBuilder, taskViewContext);
                }
            }
            // If the last item is a separator, for example one added by the final plugin, it is
            // removed so that the toolbar does not end with a separator. An empty toolbar is left
            // unchanged.
            if (builder.ItemNames.Any() && builder.ItemNames.Last() == ToolbarSeparator.DefaultName)
            {
                builder.RemoveItemAt(builder.Count - 1);
            }
        }
    }
}
