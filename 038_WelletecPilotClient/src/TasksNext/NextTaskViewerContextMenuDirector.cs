/*
 * Builds the right-click menu for the task list, and also serves as a binding converter. Convert
 * stores the bound view model and hands back the director itself. Construct works only with a
 * NextTaskViewerViewModel and adds groups in a fixed order: creation, state transitions, copy
 * link, plugin extensions and workflow editing. Each group reads the current selection on its own,
 * and the selection count decides what appears. With none selected, root task and workflow
 * creation is shown. With exactly one non-stage item selected, subitem creation, transitions and
 * the link are shown. With exactly one workflow selected, edit is shown. Extension menus are
 * offered for any selection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.Core;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.DataClasses;
using CoreResources = Welletec.Pilot.ClientCore.Properties.Resources;
using static Welletec.Pilot.BimViewer.Tools.StringExtensions;

namespace Welletec.Pilot.Client.TasksNext
{
    internal class NextTaskViewerContextMenuDirector : NextTasksListViewContextMenuDirectorBase, IValueConverter
    {
        public override string MenuName
        {
            get { return "AUIDTaskListContextMenu"; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter stores the bound value as the menu's view model. A value of another
            // type leaves ViewModel null, and Construct then adds nothing.
            ViewModel = value as INextTasksListViewModel;
            return this;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var vm = ViewModel as NextTaskViewerViewModel;
            if (vm == null)
                return;

            AddCreateCommands(contextMenu, vm);

            AddTransitions(contextMenu, vm);
            AddCopyLink(contextMenu, vm);
            AddExtensionsCommands(contextMenu, vm);
            AddEditCommands(contextMenu, vm);
        }

        public static void AddCreateCommands(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            var tasks = vm.SelectedTasks;
            // Root creation menus appear only with an empty selection. With two selected tasks,
            // neither this block nor the single-item block below adds anything.
            if (!tasks.Any())
            {
                var taskTypes = vm.TaskTypesService.RootTaskTypes;
                if (taskTypes.Any())
                {
                    var menu = contextMenu.AddItem("miCreateTaskMenuItem")
                        .WithHeader(Resources.CommandCreateNewTaskCaption)
                        .WithIcon(Icons.Instance.CreateTaskIcon)
                        .CreateSubMenu();
                    foreach (var taskType in taskTypes)
                    {
                        // Item names come from the type name passed through GetXamlName. The
                        // leading underscore in headers marks the title's first letter as the
                        // access key.
                        menu.AddItem("miCreate" + taskType.Name.GetXamlName())
                            .WithHeader("_" + taskType.Title)
                            .WithIcon(ByteImageConverter.Convert(taskType.Icon))
                            .WithCommand(vm.CreateNewTaskCommand)
                            .WithCommandParameter(taskType);
                    }

                    // Templates are added to the same submenu after the plain types, filtered to
                    // task types. The workflow submenu below filters to workflow types instead.
                    TemplateFiller.AddTaskTemplates(menu, vm.TaskTemplatesProvider, vm.Repository, t => t.IsTaskType(),
                        vm.ViewModelContext, vm.CreateTaskFromTemplateCommand);
                }

                var workflowTypes = vm.TaskTypesService.RootWorkflowTypes;
                if (workflowTypes.Any())
                {
                    var menu = contextMenu.AddItem("miCreateWorkflowMenuItem")
                        .WithHeader(Resources.CreateWorkflowCaption)
                        .WithIcon(Icons.Instance.CreateWorkflowIcon)
                        .CreateSubMenu();
                    foreach (var workflowType in workflowTypes)
                    {
                        menu.AddItem("miCreate" + workflowType.Name.GetXamlName())
                            .WithHeader("_" + workflowType.Title)
                            .WithIcon(ByteImageConverter.Convert(workflowType.Icon))
                            .WithCommand(vm.CreateNewWorkflowCommand)
                            .WithCommandParameter(workflowType);
                    }

                    TemplateFiller.AddTaskTemplates(menu, vm.TaskTemplatesProvider, vm.Repository, t => t.IsWorkflowType(),
                        vm.ViewModelContext, vm.CreateWorkflowFromTemplateCommand);
                }
            }

            // Workflow stages get no subitem creation menus, even when they are the only
            // selection.
            if (tasks.Count == 1  && !tasks[0].StorageItem.Type.IsWorkflowStageType())
            {
                var task = tasks.First().StorageItem.Type;
                var childTaskTypes = vm.TaskTypesService.GetSubTaskTypes(task).ToList();
                var childWorkflowTypes = vm.TaskTypesService.GetSubWorkflowTypes(task).ToList();
                // One separator precedes both submenus, and only if at least one of them will be
                // added.
                if (childTaskTypes.Any() || childWorkflowTypes.Any())
                    contextMenu.AddSeparator();
                if (childTaskTypes.Any())
                {
                    var menu = contextMenu.AddItem("miCreateSubTask")
                        .WithHeader(Resources.CreateSubTaskCaption)
                        .WithIcon(Icons.Instance.CreateSubTaskIcon)
                        .CreateSubMenu();
                    foreach (var taskType in childTaskTypes)
                    {
                        menu.AddItem("miCreateSubTask" + taskType.Name.GetXamlName())
                            .WithHeader("_" + taskType.Title)
                            .WithIcon(ByteImageConverter.Convert(taskType.Icon))
                            .WithCommand(vm.CreateNewSubTaskCommand)
                            .WithCommandParameter(taskType);
                    }

                    TemplateFiller.AddTaskTemplates(menu, vm.TaskTemplatesProvider, vm.Repository, t => t.IsTaskType(),
                        vm.ViewModelContext, vm.CreateSubTaskFromTemplateCommand);
                }

                if (childWorkflowTypes.Any())
                {
                    var menu = contextMenu.AddItem("miCreateSubWorkflow")
                        .WithHeader(Resources.CreateSubWorkflowCaption)
                        .WithIcon(Icons.Instance.CreateSubWorkflowIcon)
                        .CreateSubMenu();
                    foreach (var workflowType in childWorkflowTypes)
                    {
                        menu.AddItem("miCreateSubWorkflow" + workflowType.Name.GetXamlName())
                            .WithHeader("_" + workflowType.Title)
                            .WithIcon(ByteImageConverter.Convert(workflowType.Icon))
                            .WithCommand(vm.CreateNewSubWorkflowCommand)
                            .WithCommandParameter(workflowType);
                    }

                    TemplateFiller.AddTaskTemplates(menu, vm.TaskTemplatesProvider, vm.Repository, t => t.IsWorkflowType(),
                        vm.ViewModelContext, vm.CreateSubWorkflowFromTemplateCommand);
                }
            }
        }

        public static void AddTransitions(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            var tasks = vm.SelectedTasks;
            // Transitions need exactly one selected item that is not a workflow stage. Any other
            // selection adds nothing.
            if (tasks.Count != 1 || tasks[0].StorageItem.Type.IsWorkflowStageType())
                return;

            var task = tasks.First().StorageItem;
            foreach (
                var stateAttr in
                    task.Type.Attributes.Where(x => x.Type == MAttrType.UserState)
                    )
            {
                // Each user-state attribute gets its own separator. A type with two such
                // attributes therefore yields two separated groups of transitions.
                contextMenu.AddSeparator();
                var transitionManager = new TransitionManager(vm.Repository);
                // Available transitions depend on the attribute, the task's current attribute
                // values and the current person.
                var transitions = transitionManager.GetAvailableTransitions(
                    stateAttr,
                    task.Source.Attributes,
                    vm.Repository.CurrentPerson());

                foreach (var transition in transitions)
                {
                    // Transitions without a display name are not shown in the menu.
                    if (string.IsNullOrEmpty(transition.DisplayName))
                        continue;

                    var nextState = vm.Repository.GetUserState(transition.StateTo);

                    // The item name pairs the attribute name with the target state name, keeping
                    // items unique across several state attributes.
                    contextMenu.AddItem(stateAttr.Name + "_" + nextState.Name)
                        .WithHeader("_" + transition.DisplayName)
                        .WithIcon(ByteImageConverter.Convert(nextState.Icon))
                        .WithCommand(vm.SetStateCommand)
                        .WithCommandParameter(
                            new StateTransitionCommandArg
                            {
                                StateTo = nextState,
                                AttrName = stateAttr.Name
                            });
                }
            }
        }

        public static void AddCopyLink(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            var tasks = vm.SelectedTasks;
            if (tasks.Count != 1 || tasks[0].StorageItem.Type.IsWorkflowStageType())
                return;

            contextMenu.AddSeparator();
            var item = tasks.First().StorageItem;
            contextMenu.AddItem("miCopy")
                .WithHeader(CoreResources.CopyLinkCommandCaption)
                .WithIcon(Icons.Instance.LinkToIcon)
                .WithCommand(vm.CopyLinkCommand)
                .WithCommandParameter(item);

            // Items that are neither tasks nor workflows also get a navigate item, added with a
            // command but no header or icon.
            if (!item.Type.IsTaskType() && !item.Type.IsWorkflowType())
            {
                contextMenu.AddItem("miNavigate")
                .WithCommand(vm.NavigateCommand)
                .WithCommandParameter(item);
            }
        }

        private static void AddExtensionsCommands(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            var extensions = vm.ExtensionsService.GetService<IMenu<TasksViewContext2>>().ToList();

            foreach (IMenu<TasksViewContext2> extension in extensions)
            {
                // A fresh context listing the selected items is built for each extension.
                var context = new TasksViewContext2(vm.SelectedTasks.Select(n => DataObjects.Create(n.StorageItem)).ToList());

                // The builder is disposed after the extension's Build call returns.
                using (var builder = new PluginMenuBuilder<TasksViewContext2>(contextMenu, extension, context))
                    extension.Build(builder, context);
            }
        }

        private static void AddEditCommands(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            var tasks = vm.SelectedTasks;
            // Only single selections are considered here. Unlike the other groups, workflow stages
            // are not excluded up front, but the edit item still appears only for workflow types.
            if (tasks.Count != 1)
                return;

            var task = tasks.First().StorageItem;
            if (task.Type.IsWorkflowType())
            {
                contextMenu.AddSeparator();
                contextMenu.AddItem("miEditWorkflow" + task.Type.Name.GetXamlName())
                    .WithHeader(Resources.EditWorkflowCaption)
                    .WithIcon(Icons.Instance.EditIcon)
                    .WithCommand(vm.EditWorkflowCommand);
            }
        }

    }
}
