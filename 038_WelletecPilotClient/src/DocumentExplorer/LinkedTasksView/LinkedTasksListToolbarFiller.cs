/*
 * Fills the toolbar of a linked tasks list from an ITasksListViewModel. It adds commands to create
 * tasks, a sort menu, task state transition items and a copy command, followed by the items of
 * each plugin toolbar registered for LinkedTasksContext2. The create and sort submenus are filled
 * lazily through SubmenuRequested, so their contents reflect the view model at the moment the menu
 * opens. Enabled state, icons and the copy button are decided when Fill runs. A grouping menu can
 * be added through AddGroupCommand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    static class LinkedTasksListToolbarFiller
    {
        public static void Fill(IToolbarBuilder builder, ITasksListViewModel vm)
        {
            AddCreateCommand(builder, vm);
            AddSortCommand(builder, vm);
            builder.AddSeparator();
            var transitionCommandsBuilder = new TaskTransitionCommandsBuilder();
            transitionCommandsBuilder.AddTransitionItems(builder, vm, false);
            AddCopyCommand(builder, vm);
            // Plugin toolbars follow the built-in items, in the order the extensions service
            // returns them.
            var toolbars = vm.ExtensionsObserver.GetService<Welletec.Pilot.SDK.Toolbar.IToolbar<LinkedTasksContext2>>().ToList();
            foreach (var toolbar in toolbars)
            {
                // The selected storage items are wrapped anew for each plugin, and the second
                // context argument tells whether anything is selected.
                var objects = vm.SelectedNodes.Select(x => DataObjects.Create(x.StorageItem)).ToList();
                var context = new LinkedTasksContext2(objects, objects.Any());
                // The plugin builder wraps the host builder only while Build runs and is disposed
                // right after it.
                using (var b = new PluginToolbarBuilder<LinkedTasksContext2>(builder, toolbar, context))
                    toolbar.Build(b, context);
            }
        }

        public static void AddCreateCommand(IToolbarBuilder builder, ITasksListViewModel vm)
        {
            // Enabled state is read once, when the toolbar is filled; the three create buttons
            // appear only when the submenu is opened.
            var menuCreate = builder.AddMenuItem("tbiCreate")
                .WithHeader(Welletec.Pilot.VisualElements.Properties.Resources.CreateString)
                .WithIcon(Icons.Instance.CreateIcon)
                .WithIsEnabled(vm.CanCreateNewTask);
            menuCreate.SubmenuRequested += (o, e) =>
            {
                e.Builder.AddButtonItem("tbiCreateNewTask").WithCommand(vm.CreateNewTaskCommand);
                e.Builder.AddButtonItem("tbiCreateNewAgreementTask").WithCommand(vm.CreateNewAgreementTaskCommand);
                e.Builder.AddButtonItem("tbiCreateNewReviewTask").WithCommand(vm.CreateNewReviewTaskCommand);
            };
        }

        public static void AddSortCommand(IToolbarBuilder builder, ITasksListViewModel vm)
        {
            // When there is no sort state, the ascending icon is shown.
            var sortDirection = vm.SortState != null ? vm.SortState.SortDirection : ListSortDirection.Ascending;
            var menuSort = builder.AddMenuItem("tbiSort")
                .WithHeader(LocalizationResources.MenuSort)
                .WithIcon(sortDirection == ListSortDirection.Ascending ? Icons.Instance.AscSortIcon : Icons.Instance.SortIcon);
            menuSort.SubmenuRequested += (o, e) =>
            {
                // This runs each time the submenu opens, so it uses the sort state current at that
                // moment rather than the one that chose the icon.
                foreach (var property in Client.Tasks.TasksListBase.TasksListViewContextMenuDirectorBase.SortProperties)
                {
                    // The property currently sorted on gets an item whose id carries the
                    // direction, for example "miDescendingDeadline" for a descending sort on
                    // Deadline. Its parameter flips the direction and its icon shows the current
                    // one.
                    if (vm.SortState != null && vm.SortState.PropertyName == property.Key.Name)
                    {
                        e.Builder.AddButtonItem("mi" + vm.SortState.SortDirection + property.Key.Name)
                            .WithHeader(property.Value)
                            .WithCommand(vm.SortCommand)
                            .WithCommandParameter(new SortStateS(property.Key.Name, MenuItemsProvider.InvertSortDirection(vm.SortState.SortDirection)))
                            .WithIcon(MenuItemsProvider.GetSortIcon(vm.SortState.SortDirection));
                    }
                    else
                        e.Builder.AddButtonItem("miAscending")
                            .WithHeader(property.Value)
                            .WithCommand(vm.SortCommand)
                            .WithCommandParameter(new SortStateS(property.Key.Name, ListSortDirection.Ascending));
                }
            };
        }

        public static void AddGroupCommand(IToolbarBuilder builder, ITasksListViewModel vm)
        {
            var groupSort = builder.AddMenuItem("tbiGroup")
                .WithHeader(LocalizationResources.MenuGrouping)
                .WithIcon(Icons.Instance.GroupIcon);
            groupSort.SubmenuRequested += (o, e) =>
            {
                // The "none" item is checked when there is no group state, and it sends a null
                // parameter.
                e.Builder.AddToggleItem("miGroupingNone")
                    .WithIsChecked(vm.GroupState == null)
                    .WithHeader(String.Format("({0})", Welletec.Pilot.VisualElements.Properties.Resources.NoString))
                    .WithCommand(vm.GroupCommand)
                    .WithCommandParameter(null);
                // Grouping offers the same properties as sorting.
                foreach (var property in TasksListViewContextMenuDirectorBase.SortProperties)
                {
                    // The second GroupStateS argument is true only for DateTime and nullable
                    // DateTime properties.
                    e.Builder.AddToggleItem("miGrouping" + property.Key.Name)
                        .WithIsChecked(vm.GroupState != null && vm.GroupState.PropertyName == property.Key.Name)
                        .WithHeader(property.Value)
                        .WithCommand(vm.GroupCommand)
                        .WithCommandParameter(new GroupStateS(property.Key.Name, property.Key.Type == typeof(DateTime) || property.Key.Type == typeof(DateTime?)));
                }
            };
        }

        public static void AddCopyCommand(IToolbarBuilder builder, ITasksListViewModel vm)
        {
            var items = vm.SelectedNodes.ToList();
            // The copy button appears only when exactly one task is selected and new tasks may be
            // created.
            if (items.Count != 1 || !vm.CanCreateNewTask) return;
            builder.AddButtonItem("tbiCreateCopyTask").WithCommand(vm.CreateCopyTaskCommand);
        }
    }
}
