/*
 * Builds the right-click menu of the task viewer from the current task selection. The class is
 * also an IValueConverter. Binding a view model through it stores that view model and returns the
 * director itself, so the bound target receives a director ready to build its menu. An empty
 * selection gets the creation, template and plugin items. A non-empty selection gets copy and
 * workflow items for a single task, then state transition items and plugin items. Plugin
 * extensions of two kinds each receive the selected tasks converted to task objects and add items
 * through a disposable host.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using MenuHostItem = Welletec.Pilot.PluginLoader.ClientHost.MenuHostItem;

namespace Welletec.Pilot.Client.Tasks
{
    [Obsolete]
    internal class TaskViewerContextMenuDirector : TasksListViewContextMenuDirectorBase, IValueConverter
    {
        /// <summary>
        /// The converter sets ViewModel as a side effect. A value that is not an
        /// ITaskViewerViewModel sets it to null, and Construct then adds nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ViewModel = value as ITaskViewerViewModel;
            return this;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only a TaskViewerViewModel is handled; any other view model leaves the menu empty.
        /// </summary>
        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var vm = ViewModel as TaskViewerViewModel;
            if (vm == null)
            {
                return;
            }

            var selectedNodes = vm.SelectedNodes;
            if (selectedNodes.Count == 0)
            {
                contextMenu.AddItem("miCreateNewTask")
                    .WithCommand(vm.CreateNewTaskCommand);
                contextMenu.AddItem("miCreateNewAgreementTask")
                    .WithCommand(vm.CreateNewAgreementTaskCommand);
                contextMenu.AddItem("miCreateNewReviewTask")
                    .WithCommand(vm.CreateNewReviewTaskCommand);
                contextMenu.AddSeparator();
                // With nothing selected, the template item receives an empty sequence of storage
                // items.
                TaskTemplateContextMenu.WithCreateFromTemplateItem(contextMenu, vm, LocalizationResources.CreateFromTemplateMenuHeader, selectedNodes.Select(i => i.StorageItem));
                contextMenu.AddItem("miTemplatesManagement").WithCommand(vm.ShowTaskTemplatesManagementViewCommand);
                contextMenu.AddSeparator();
                BuildPluginObjectsContextMenu(contextMenu, vm);
                return;
            }

            // Copy and workflow editing apply to one task only. With several tasks selected, the
            // menu goes straight to the transition and plugin items.
            if (selectedNodes.Count == 1)
            {
                contextMenu.AddItem("miCreateCopyTask").WithCommand(vm.CreateCopyTaskCommand);
                contextMenu.AddSeparator();
                contextMenu.AddItem("miEditWorkflow")
                    .WithCommand(vm.EditWorkflowCommand);
            }

            BuildStateTransitionsMenu(contextMenu, selectedNodes);
            BuildPluginObjectsContextMenu(contextMenu, vm);
        }

        /// <summary>
        /// Runs each ITaskContextMenu extension with the selected tasks as task objects. The menu
        /// host is disposed right after that extension has built its part.
        /// </summary>
        private void BuildPluginObjectsContextMenu_old(IContextMenuBuilder contextMenu, TaskViewerViewModel vm)
        {
            var service = vm.ExtensionsObserver.GetService<ITaskContextMenu>();
            foreach (var extension in service)
            {
                // The task object list is rebuilt for each extension, so an extension that changes
                // its list does not affect the next one.
                var taskObjects = vm.SelectedNodes
                   .Select(n => DataObjects.Create(n.StorageItem).ToTaskObject()).ToList();
                using (var menuHost = new MenuHostItem(contextMenu, extension))
                {
                    extension.BuildContextMenu(menuHost, taskObjects);
                }
            }
        }

        /// <summary>
        /// First runs the ITaskContextMenu extensions through BuildPluginObjectsContextMenu_old,
        /// then the IMenu&lt;TasksViewContext&gt; extensions. Their items are added in that order,
        /// after the built-in items.
        /// </summary>
        private void BuildPluginObjectsContextMenu(IContextMenuBuilder contextMenu, TaskViewerViewModel vm)
        {
            BuildPluginObjectsContextMenu_old(contextMenu, vm);
            var service = vm.ExtensionsObserver.GetService<IMenu<TasksViewContext>>();
            foreach (var extension in service)
            {
                var taskObjects = vm.SelectedNodes
                    .Select(n => DataObjects.Create(n.StorageItem).ToTaskObject()).ToList();
                // Each extension receives its own TasksViewContext over a fresh list of task
                // objects.
                var taskViewContext = new TasksViewContext(taskObjects);
                using (var menuHost = new PluginMenuBuilder<TasksViewContext>(contextMenu, extension, taskViewContext))
                {
                    extension.Build(menuHost, taskViewContext);
                }
            }
        }
    }
}
