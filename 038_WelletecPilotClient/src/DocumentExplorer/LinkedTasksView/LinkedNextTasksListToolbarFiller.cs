/*
 * Fills the toolbar of the task list linked to a document. It adds a filter button that shows task
 * counts, then the create and transition commands, then sorting, grouping and display options,
 * with separators between the three groups. Plugin toolbars come last, and each gets a context
 * built from the tasks selected at that time.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.VisualElements.Tools;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    internal static class LinkedNextTasksListToolbarFiller
    {
        public static void Fill(IToolbarBuilder builder, NextTaskFiltersViewModel filterItems, INextTaskViewerViewModel vm, Func<INextTaskFilterItem, int?> getFilterTaskCount)
        {
            NextTaskViewerToolbarFiller.AddTaskFilterButton(builder, filterItems, getFilterTaskCount);
            builder.AddSeparator();
            NextTaskViewerToolbarFiller.AddCreateCommand(builder, vm);
            NextTaskViewerToolbarFiller.AddTransitions(builder, vm);
            builder.AddSeparator();
            NextTaskViewerToolbarFiller.AddSortingButton(builder, vm, false, false);
            NextTaskViewerToolbarFiller.AddGroupingButton(builder, vm, false, false, false);
            NextTaskViewerToolbarFiller.AddTaskDisplayOptions(builder, vm, false);

            // Plugin items are added after the built-in ones, so they appear at the end of the
            // toolbar.
            AddExtensionsCommands(builder, vm);
        }
        private static void AddExtensionsCommands(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            var extensions = vm.ExtensionsObserver.GetService<IToolbar<LinkedTasksContext2>>().ToList();
            foreach (IToolbar<LinkedTasksContext2> toolbar in extensions)
            {
                // The context is rebuilt for each plugin from the same selection; with no task
                // selected it holds an empty list and a false flag.
                var objects = vm.SelectedTasks.Select(x => DataObjects.Create(x.StorageItem)).ToList();
                var context = new LinkedTasksContext2(objects, objects.Any());
                // Each plugin builds inside its own wrapper, which is disposed when Build returns.
                using (var pluginToolbarBuilder = new PluginToolbarBuilder<LinkedTasksContext2>(builder, toolbar, context))
                {
                    toolbar.Build(pluginToolbarBuilder, context);
                }
            }
        }
    }
}
