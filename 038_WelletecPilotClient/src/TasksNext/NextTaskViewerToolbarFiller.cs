/*
 * Builds the task viewer toolbar from the state of an INextTaskViewerViewModel. Fill calls the
 * adders in a fixed order: create menus, state transitions, edit, additional filters, sorting,
 * grouping, template manager and plugin toolbars. Most submenus are filled in SubmenuRequested
 * handlers, which read view model flags when the menu opens. The sorting handler instead uses the
 * sort field, direction and field list captured when the toolbar was filled. AddSortingButton,
 * AddGroupingButton, AddTaskFilterButton and AddTaskDisplayOptions are public and take caption and
 * separator flags, so other views can reuse them. Sortable fields come from repository metadata:
 * creation date plus the sortable attributes of task types, merged by attribute name and Lucene
 * field name.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Controls.ObjContextMenu.MenuItems;
using Welletec.Pilot.Client.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.Client.TasksNext.TaskGroupings;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;
using IToolbarButtonItemBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarButtonItemBuilder;
using IToolbarMenuButtonItemBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarMenuButtonItemBuilder;
using Welletec.Pilot.ClientCore;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.SDK;
using static Welletec.Pilot.BimViewer.Tools.StringExtensions;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// Has no instance state; the only shared state is the static field-name mapper and the
    /// constants declared near the end of the class.
    /// </summary>
    internal static class NextTaskViewerToolbarFiller
    {
        /// <summary>
        /// Runs every adder against the same builder in this fixed order, so each group of items is
        /// added after the previous group.
        /// </summary>
        public static void Fill(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            AddCreateCommand(builder, vm);

            AddTransitions(builder, vm);

            AddEditCommands(builder, vm);

            AddAdditionalFiltersButton(builder, vm);

            AddSortingButton(builder, vm);

            AddGroupingButton(builder, vm);

            AddTaskTemplatesManager(builder, vm);

            AddExtensionsCommands(builder, vm);
        }

        /// <summary>
        /// Добавление кнопок переходов состояний задачи
        /// </summary>
        public static void AddTransitions(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            // Transitions appear only when exactly one non-stage item is selected. The count check
            // comes first, so the [0] index on the right side never runs on an empty selection.
            if (vm.SelectedTasks.Count != 1 || vm.SelectedTasks[0].StorageItem.Type.IsWorkflowStageType())
                return;
            IObject task = vm.SelectedTasks.First().StorageItem;

            // Each UserState attribute of the task type produces its own set of buttons, so a type
            // with two state attributes shows transitions for both.
            IEnumerable<INAttribute> attrTransition = task.Type.Attributes.Where(x => x.Type == MAttrType.UserState);
            foreach (INAttribute attr in attrTransition)
            {
                // A new manager is created for every attribute, and all of them use the same
                // repository.
                var transitionManager = new TransitionManager(vm.Repository);
                // Which transitions are available depends on the attribute, the current attribute
                // values of the task's source and the current person.
                foreach (INTransition t in transitionManager.GetAvailableTransitions(attr, task.Source.Attributes, vm.Repository.CurrentPerson()))
                    if (!string.IsNullOrEmpty(t.DisplayName))
                    {
                        // Transitions without a display name are skipped, and every visible
                        // transition gets its own preceding separator.
                        builder.AddSeparator();
                        // The target state is looked up to supply the item's name suffix and its
                        // icon.
                        INUserState state = vm.Repository.GetUserState(t.StateTo);
                        // The item name joins the attribute and state names, e.g. "status" and
                        // "done" give "status_done", so items stay distinct across attributes. The
                        // parameter carries both values so SetStateCommand knows which attribute
                        // to change.
                        builder
                            .AddButtonItem(attr.Name + "_" + state.Name)
                            .WithHeader("_" + t.DisplayName)
                            .WithIcon(ByteImageConverter.Convert(state.Icon))
                            .WithCommand(vm.SetStateCommand)
                            .WithCommandParameter(new StateTransitionCommandArg
                            {
                                StateTo = state,
                                AttrName = attr.Name
                            });
                    }
            }
        }

        /// <summary>
        /// Добавление тулбара дополнительных фильтров
        /// </summary>
        public static void AddAdditionalFiltersButton(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            // The separator is always added here, unlike the optional separators in the sorting
            // and grouping adders.
            builder.AddSeparator();

            // The submenu is rebuilt from view model flags each time it opens. The "completed" and
            // "revoked" toggles are checked when the matching hiding flag is false. The workflow
            // and subtask collapse toggles are enabled only while grouping by workflows and
            // stages.
            builder
                .AddMenuItem("tbiTasksDisplayOptions")
                .WithHeader(Resources.CommandAdditionalFiltersSettings)
                .WithIcon(Icons.Instance.FilterSettingsIcon)
                .SubmenuRequested += (o, e) => {
                    // группа "настройка дополнительных фильтров"
                    e.Builder
                        .AddButtonItem("tbiGroupPersonalTemplatesProcesses")
                        .WithHeader(new GroupHeaderMenuItem(Resources.CommandAdditionalFiltersSettings))
                        .WithIsEnabled(false);
                    // поле - показывать выполненные
                    e.Builder
                        .AddToggleItem("tbiShowCompleted")
                        .WithIsChecked(!vm.IsHidingCompletedChildren)
                        .WithHeader(Resources.CommandCompletedTasks)
                        .WithCommand(vm.ShowCompletedCommand);
                    // поле - показывать отозванные
                    e.Builder
                        .AddToggleItem("tbiShowRevoked")
                        .WithIsChecked(!vm.IsHidingRevokedChildren)
                        .WithHeader(Resources.CommandRevokedTasks)
                        .WithCommand(vm.ShowRevokedCommand);
                    // поле - скрывать группировки
                    e.Builder
                        .AddToggleItem("tbiShowTaskGroupingsCollapsed")
                        .WithIsChecked(vm.ShowTaskGroupingsCollapsed)
                        .WithIsEnabled(vm.IsGroupingEnabled)
                        .WithHeader(Resources.CommandShowTaskGroupingsCollapsed)
                        .WithCommand(vm.ShowTaskGroupingsCollapsedCommand);
                    // поле - скрывать контракты
                    e.Builder
                        .AddToggleItem("tbiShowWorflowsCollapsed")
                        .WithIsChecked(vm.ShowWorkflowsCollapsed)
                        .WithIsEnabled(vm.GroupByWorkflowsAndStages)
                        .WithHeader(Resources.CommandShowWorkflowsCollapsed)
                        .WithCommand(vm.ShowWorkflowsCollapsedCommand);
                    // поле - скрывать подзадачи
                    e.Builder
                        .AddToggleItem("tbiShowSubtasksCollapsed")
                        .WithIsChecked(vm.ShowSubtasksCollapsed)
                        .WithIsEnabled(vm.GroupByWorkflowsAndStages)
                        .WithHeader(Resources.CommandShowSubtasksCollapsed)
                        .WithCommand(vm.ShowSubtasksCollapsedCommand);
                };
        }

        /// <summary>
        /// Добавление кнопки сортировок
        /// </summary>
        public static void AddSortingButton(IToolbarBuilder builder, INextTaskViewerViewModel vm, bool showCaption = true, bool addSeparator = true)
        {
            // Callers that place the button elsewhere can pass false to skip the leading
            // separator.
            if (addSeparator)
            {
                builder.AddSeparator();
            }

            var sortingMenuButtonBuilder = builder
                .AddMenuItem("tbiSort");

            // With no usable sort state, the button falls back to the creation field, descending.
            var sortField = SORTING_DEFAULT_FIELD;
            var sortDirection = SORTING_DEFAULT_FIELD_DIRECTION;

            // A filter-specific sort state wins over the view model's general SortState; the
            // general one is used only when the filter has none.
            var currentSortingState = vm.FilterSortState;
            var effectiveSortingState = currentSortingState ?? vm.SortState;
            // A state with an empty property name counts as no sort, so the defaults stay in
            // place.
            if (effectiveSortingState != null
                && !string.IsNullOrEmpty(effectiveSortingState.PropertyName))
            {
                sortField = effectiveSortingState.PropertyName;
                sortDirection = effectiveSortingState.SortDirection;
            }

            // The button icon follows the direction: Ascending shows AscSortIcon and Descending
            // shows SortIcon.
            sortingMenuButtonBuilder
                .WithHeader(Resources.MenuSort)
                .WithShowCaption(showCaption)
                .WithIcon(ChooseSortingIcon(sortDirection))
                .WithIsEnabled(true);

            // While any grouping is active, the button stays disabled and gets no submenu. The
            // return comes before metadata is read, so no field list is built.
            if (vm.GroupByWorkflowsAndStages || vm.IsGroupingEnabled)
            {
                sortingMenuButtonBuilder
                    .WithIsEnabled(false);
                return;
            }

            // Metadata is read each time the toolbar is filled, so the field list follows the
            // current repository schema.
            var metadata = vm.Repository.GetMetadata();
            var sortableFields = GetSortableFields(metadata);
            // The current field is matched against the available fields by Lucene name, using
            // case-sensitive ordinal string equality.
            var isCurrentSortFieldExists = sortableFields.Any(x => x.LuceneName.Equals(sortField));
            // A sort that came from the filter is kept even when its field is not in the list.
            // Only the view model's general sort falls back.
            var skipSortIconCorrection = currentSortingState != null;
            // Example: SortState names an attribute no longer in metadata and the filter has no
            // sort. The field resets to "DObject.Created" descending and the icon is reset.
            // vm.SortState itself is not changed.
            if (!isCurrentSortFieldExists && !skipSortIconCorrection)
            {
                sortField = SORTING_DEFAULT_FIELD;
                sortDirection = SORTING_DEFAULT_FIELD_DIRECTION;

                sortingMenuButtonBuilder
                    .WithIcon(ChooseSortingIcon(sortDirection));
            }

            // The handler captures sortField, sortDirection and sortableFields as they were at
            // fill time, so opening the menu does not re-read the view model.
            sortingMenuButtonBuilder.SubmenuRequested += (o, e) =>
            {
                // Clicking the currently sorted field sends the opposite direction, which toggles
                // it.
                var opositeDirection = sortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;

                var tooltipTemplate = Resources.TypesListTooltip;
                var allTypesTooltip = Resources.AllTypes;
                foreach (var sortableField in sortableFields)
                {
                    // Selection is matched by Lucene name, the same key the sort state uses.
                    var isSelected = sortableField.LuceneName.Equals(sortField);
                    // Example: sorted by creation descending. Clicking the creation item sends
                    // Ascending. Any other field always starts Ascending.
                    var buttonSortDirection = isSelected ? opositeDirection : ListSortDirection.Ascending;
                    // The tooltip for an attribute lists the titles of the task types that carry
                    // it, one per line. The creation field says it applies to all types.
                    var tooltip = sortableField.IsAttribute
                        ? tooltipTemplate + Environment.NewLine +
                          string.Join(Environment.NewLine, sortableField.RelatedTaskTypes)
                        : tooltipTemplate + Environment.NewLine +
                          allTypesTooltip;
                    
                    // The selected item's name also gets the direction and "_selected", e.g.
                    // "mi_X_Descending_selected", so its name changes when the direction or
                    // selection changes.
                    var itemName = $"mi_{sortableField.LuceneName}";
                    if (isSelected)
                    {
                        itemName = $"{itemName}_{sortDirection}_selected";
                    }

                    // The command parameter is a new SortStateS built from the Lucene name and the
                    // direction this item should apply.
                    IToolbarButtonItemBuilder sortingFieldToolbarItemBuilder = e.Builder
                        .AddButtonItem(itemName)
                        .WithHeader(sortableField.Title)
                        .WithCommand(vm.SortCommand)
                        .WithHint(tooltip)
                        .WithCommandParameter(new SortStateS(sortableField.LuceneName, buttonSortDirection));

                    // Only the selected item gets an arrow icon: up for Ascending, down otherwise.
                    if (isSelected)
                    {
                        sortingFieldToolbarItemBuilder.WithIcon(GetSortIcon(sortDirection));
                    }
                }
            };
        }

        /// <summary>
        /// Добавление кнопки группировок
        /// </summary>
        public static void AddGroupingButton(IToolbarBuilder builder, INextTaskViewerViewModel vm,
            bool allowGroupingByWorkflowsAndStages = true, bool showCaption = true, bool addSeparator = true)
        {
            // Optional, as in the sorting adder, for callers embedding the button after their own
            // items.
            if (addSeparator)
            {
                builder.AddSeparator();
            }

            // Unlike sorting, the grouping button is never disabled, and its icon does not depend
            // on state.
            IToolbarMenuButtonItemBuilder groupingsMenuButtonBuilder = builder
                .AddMenuItem("tbiGrouping")
                .WithHeader(Resources.MenuGrouping)
                .WithShowCaption(showCaption)
                .WithIcon(Icons.Instance.TaskGroupIcon);

            // The submenu is rebuilt on every open from the controller's current groupings and
            // selections.
            groupingsMenuButtonBuilder.SubmenuRequested += (o, e) =>
            {
                // Callers that pass false get no workflow-and-stage toggle; only the grouping list
                // and the Configure item appear.
                if (allowGroupingByWorkflowsAndStages)
                {
                    e.Builder
                        .AddToggleItem("tbiEnableGroupingByWorkflowsAndStages")
                        .WithIsChecked(vm.GroupByWorkflowsAndStages)
                        .WithHeader(Resources.CommandToggleTasksGroupingByWorkflowsAndStages)
                        .WithCommand(vm.ToggleTasksGroupingByWorkflowsAndStagesCommand);
                }

                // группировки: общие
                if (vm.TaskGroupingsController.CommonGroupings.Any())
                {
                    // A separator is added only when something precedes it, so the menu never
                    // starts with one.
                    if (e.Builder.Count > 0)
                    {
                        e.Builder.AddSeparator();
                    }

                    // Each grouping item is sent to GroupCommand as its own parameter.
                    foreach (INextTaskGroupingItem item in vm.TaskGroupingsController.CommonGroupings)
                    {
                        // Selection is compared by title, not reference. With no selected item the
                        // comparison is against null, so nothing is checked. Two items sharing a
                        // title would both appear checked.
                        var isSelected = item.Title == vm.TaskGroupingsController.SelectedCommonGroupingItem?.Title;
                        // Names are built from titles, and the selected one gets "_selected", so
                        // its name changes when it becomes selected.
                        var itemName = $"mi_{item.Title}";
                        if (isSelected)
                        {
                            itemName += "_selected";
                        }

                        e.Builder
                            .AddToggleItem(itemName)
                            .WithIsChecked(isSelected)
                            .WithHeader(item.Title)
                            .WithCommand(vm.GroupCommand)
                            .WithCommandParameter(item);
                    }
                }

                // группировки: пользовательские
                if (vm.TaskGroupingsController.PersonalGroupings.Any())
                {
                    // Same separator rule as for the common groupings, so common and personal
                    // groupings are split by a separator only when both are present.
                    if (e.Builder.Count > 0)
                    {
                        e.Builder.AddSeparator();
                    }

                    foreach (INextTaskGroupingItem item in vm.TaskGroupingsController.PersonalGroupings)
                    {
                        // Personal groupings are compared against their own selected item, so a
                        // common and a personal grouping can both show as checked.
                        var isSelected = item.Title == vm.TaskGroupingsController.SelectedPersonalGroupingItem?.Title;
                        var itemName = $"mi_{item.Title}";
                        if (isSelected)
                        {
                            itemName += "_selected";
                        }
                        
                        e.Builder
                            .AddToggleItem(itemName)
                            .WithIsChecked(isSelected)
                            .WithHeader(item.Title)
                            .WithCommand(vm.GroupCommand)
                            .WithCommandParameter(item);
                    }
                }

                // The Configure item is always present. It gets a separator only when toggles or
                // groupings appear above it.
                if (e.Builder.Count > 0)
                {
                    e.Builder.AddSeparator();
                }

                // This item opens the groupings editor instead of applying a grouping.
                e.Builder
                    .AddButtonItem("tbiConfigureGrouping")
                    .WithHeader(Resources.CommandConfigure)
                    .WithCommand(vm.ShowTaskGroupingsEditorCommand);
            };
        }

        #region common

        /// <summary>
        /// Picks the icon for the sort button itself; GetSortIcon picks the arrow shown on the
        /// selected submenu item.
        /// </summary>
        private static ImageSource ChooseSortingIcon(ListSortDirection sortDirection)
        {
            return sortDirection == ListSortDirection.Ascending
                ? Icons.Instance.AscSortIcon
                : Icons.Instance.SortIcon;
        }

        #endregion

        #region редактирование объекта

        /// <summary>
        /// Добавление кнопок редактирования контракта/задачи
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="vm"></param>
        private static void AddEditCommands(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            // Editing is offered only for a single selected item.
            if (vm.SelectedTasks.Count != 1)
                return;

            var firstNode = vm.SelectedTasks[0];
            // Only workflow items get the edit button; plain tasks and stages do not.
            if (!firstNode.StorageItem.Type.IsWorkflowType())
                return;

            // The item is converted to read its user state and revocation flag.
            var nextTask = firstNode.StorageItem.ToNextTask();

            var type = nextTask.Type;

            // Completed or revoked workflows get no edit button.
            if (!nextTask.UserState.IsCompletionState && !nextTask.IsRevoked)
            {
                builder.AddSeparator();
                // The item name includes the XAML-safe form of the type name, so each workflow
                // type gets a distinct name.
                builder.AddButtonItem("miEditWorkflowToolbarButton" + type.Name.GetXamlName())
                    .WithHeader(Resources.EditWorkflowCaption)
                    .WithIcon(Icons.Instance.EditIcon)
                    .WithCommand(vm.EditWorkflowCommand);
            }
        }

        #endregion

        #region создание

        /// <summary>
        /// Adds the root create menus first, then the create-sub menus when exactly one non-stage
        /// item is selected.
        /// </summary>
        public static void AddCreateCommand(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            // The list is captured by the handler below, so the submenu shows the types read at
            // fill time.
            IReadOnlyList<INType> rootTaskTypes = vm.TaskTypesService.RootTaskTypes;
            // With no root task types, the create-task menu is not added at all.
            if (rootTaskTypes.Any())
            {
                var createTaskButton = builder.AddMenuItem("miCreateTask");
                createTaskButton.WithHeader(Resources.CommandCreateNewTaskCaption)
                    .WithIcon(Icons.Instance.CreateTaskIcon);

                // Each open lists one button per root task type, and each button passes its type
                // to CreateNewTaskCommand.
                createTaskButton.SubmenuRequested += (s, a) =>
                {
                    foreach (INType type in rootTaskTypes)
                    {
                        a.Builder.AddButtonItem("miCreate" + type.Name.GetXamlName())
                            .WithHeader("_" + type.Title)
                            .WithCommand(vm.CreateNewTaskCommand)
                            .WithCommandParameter(type)
                            .WithIcon(ByteImageConverter.Convert(type.Icon));
                    }

                    // Task templates are added after the type buttons. They are filtered to task
                    // types and use their own template command.
                    TemplateFiller.AddTaskTemplates(a.Builder, vm.TaskTemplatesProvider, vm.Repository, t => t.IsTaskType(), vm.ViewModelContext, vm.CreateTaskFromTemplateCommand);
                };
            }

            // Same pattern for workflows: no menu when there are no root workflow types.
            IReadOnlyList<INType> rootWorkflowTypes = vm.TaskTypesService.RootWorkflowTypes;
            if (rootWorkflowTypes.Any())
            {
                var createWorkflowButton = builder.AddMenuItem("miCreateWorkflow");
                createWorkflowButton.WithHeader(Resources.CreateWorkflowCaption)
                    .WithIcon(Icons.Instance.CreateWorkflowIcon);

                createWorkflowButton.SubmenuRequested += (s, a) =>
                {
                    foreach (INType type in rootWorkflowTypes)
                    {
                        a.Builder.AddButtonItem("miCreate" + type.Name.GetXamlName())
                            .WithHeader("_" + type.Title)
                            .WithCommand(vm.CreateNewWorkflowCommand)
                            .WithCommandParameter(type)
                            .WithIcon(ByteImageConverter.Convert(type.Icon));
                    }

                    // Workflow templates are filtered to workflow types and use
                    // CreateWorkflowFromTemplateCommand.
                    TemplateFiller.AddTaskTemplates(a.Builder, vm.TaskTemplatesProvider, vm.Repository, t => t.IsWorkflowType(), vm.ViewModelContext, vm.CreateWorkflowFromTemplateCommand);
                };
            }

            // The root create menus above stay in place whatever the selection is; only the sub
            // menus depend on it.
            var selectedTasks = vm.SelectedTasks;
            if (selectedTasks.Count != 1 || selectedTasks[0].StorageItem.Type.IsWorkflowStageType())
            {
                return;
            }

            // The selected item's type is the parent type used to look up allowed child task and
            // workflow types.
            INType workflowType = selectedTasks.First().StorageItem.Type;
            // Both lists are built once here, and the handlers reuse them on every open.
            var subTaskTypes = vm.TaskTypesService.GetSubTaskTypes(workflowType).ToList();
            var subWorkflowTypes = vm.TaskTypesService.GetSubWorkflowTypes(workflowType).ToList();
            // One separator is shared by both sub menus and is added only when at least one of
            // them will appear.
            if (subTaskTypes.Any() || subWorkflowTypes.Any())
                builder.AddSeparator();
            if (subTaskTypes.Any())
            {
                IToolbarMenuButtonItemBuilder createSubTaskButton = builder.AddMenuItem("tbiCreateSubTask");
                createSubTaskButton.WithHeader(Resources.CreateSubTaskCaption)
                    .WithIcon(Icons.Instance.CreateSubTaskIcon);

                // Each subtask type passes itself to CreateNewSubTaskCommand, followed by task
                // templates.
                createSubTaskButton.SubmenuRequested += (sto, ste) =>
                {
                    foreach (INType type in subTaskTypes)
                        ste.Builder.AddButtonItem("tbiCreateSubTask" + type.Name)
                            .WithHeader("_" + type.Title)
                            .WithIcon(ByteImageConverter.Convert(type.Icon))
                            .WithCommand(vm.CreateNewSubTaskCommand)
                            .WithCommandParameter(type);
                            
                    TemplateFiller.AddTaskTemplates(ste.Builder, vm.TaskTemplatesProvider, vm.Repository, t => t.IsTaskType(), vm.ViewModelContext, vm.CreateSubTaskFromTemplateCommand);
                };
            }

            // The sub-workflow menu appears only when the parent type allows child workflow types.
            if (subWorkflowTypes.Any())
            {
                IToolbarMenuButtonItemBuilder createSubWorkflowButton = builder.AddMenuItem("tbiCreateSubWorkflowMenu");
                createSubWorkflowButton.WithHeader(Resources.CreateSubWorkflowCaption)
                    .WithIcon(Icons.Instance.CreateSubWorkflowIcon)
                    .WithCommand(vm.CreateNewSubWorkflowCommand);

                // Each workflow type passes itself to CreateNewSubWorkflowCommand, followed by
                // workflow templates.
                createSubWorkflowButton.SubmenuRequested += (wfo, wfe) =>
                {
                    foreach (INType type in subWorkflowTypes)
                        wfe.Builder.AddButtonItem("tbiCreateSubWorkflow" + type.Name.GetXamlName())
                            .WithHeader("_" + type.Title)
                            .WithIcon(ByteImageConverter.Convert(type.Icon))
                            .WithCommand(vm.CreateNewSubWorkflowCommand)
                            .WithCommandParameter(type);

                    TemplateFiller.AddTaskTemplates(wfe.Builder, vm.TaskTemplatesProvider, vm.Repository, t => t.IsWorkflowType(), vm.ViewModelContext, vm.CreateSubWorkflowFromTemplateCommand);
                };
            }
        }

        #endregion

        #region расширения для контекстного меню

        /// <summary>
        /// Lets every registered plugin toolbar for TasksViewContext2 add items after the built-in
        /// ones.
        /// </summary>
        private static void AddExtensionsCommands(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            var toolbars = vm.ExtensionsObserver.GetService<IToolbar<TasksViewContext2>>().ToList();

            foreach (var toolbar in toolbars)
            {
                // The selection is converted anew for every plugin, so each one gets its own data
                // object list and context.
                var pluginDataObjects = vm.SelectedTasks
                    .Select(n => DataObjects.Create(n.StorageItem))
                    .ToList();
                var context = new TasksViewContext2(pluginDataObjects);
                // The using block disposes the plugin builder after Build, even when Build throws.
                using (var pluginToolbarBuilder = new PluginToolbarBuilder<TasksViewContext2>(builder, toolbar, context))
                {
                    toolbar.Build(pluginToolbarBuilder, context);
                }
            }
        }

        #endregion

        #region управление шаблонами задач

        /// <summary>
        /// Always adds a separator followed by a button bound to the templates management command.
        /// </summary>
        private static void AddTaskTemplatesManager(IToolbarBuilder builder, INextTaskViewerViewModel vm)
        {
            builder.AddSeparator();

            builder.AddButtonItem("tbiTemplatesManager")
                .WithCommand(vm.ShowTaskTemplatesManagementViewCommand);
        }

        #endregion

        #region фильтры

        public static void AddTaskFilterButton(IToolbarBuilder builder, NextTaskFiltersViewModel filters, Func<INextTaskFilterItem, int?> getFilterTaskCount = null)
        {
            // A filter counts as selected only when it exists and has a non-empty caption.
            var selectedFilter = filters.SelectedFilter;
            var filterIsSelected = !string.IsNullOrEmpty(selectedFilter?.Caption);

            // A count is requested only for a selected filter with a valid search expression and a
            // supplied callback; otherwise taskCount stays null.
            var taskCount = filterIsSelected && IsFilterExpressionValid(selectedFilter)
                ? getFilterTaskCount?.Invoke(selectedFilter)
                : null;
            // Example: a count of 7 gives " (7)". A null suffix adds nothing when concatenated, so
            // the hint reads just "label: caption".
            var countSuffix = taskCount != null
                ? $" ({taskCount.Value})"
                : null;
            // The header shows the selected filter's caption or the generic label. The count is
            // passed separately as the caption suffix, and the caption width is capped by
            // FilterCaptionMaxWidth.
            var filterMenu = builder.AddMenuItem("tbiSelectedFilter")
                .WithHeader(filterIsSelected ? selectedFilter.Caption : Resources.CommandTaskFilter)
                .WithHint(filterIsSelected 
                    ? Resources.CommandTaskFilter + ": " + selectedFilter.Caption + countSuffix 
                    : Resources.CommandTaskFilter)
                .WithIcon(Icons.Instance.EnabledFilterIcon)
                .WithCaptionMaxWidth(FilterCaptionMaxWidth)
                .WithCaptionSuffix(countSuffix);

            // Each open calls the count callback again for every filter through
            // GetFilterCaptionWithCount.
            filterMenu.SubmenuRequested += (s,args) =>
            {
                var menuBuilder = args.Builder;
                // Items are named by index (tbiFilter0, tbiFilter1, …), not by caption.
                int i = 0;
                // The filters are copied to a list before the items are built.
                foreach (var current in filters.Filters.ToList())
                {
                    var filter = current;
                    // The selected filter is re-read on every iteration and matched by kind and
                    // caption, not by reference.
                    var currentFilter = filters.SelectedFilter;
                    var selected = currentFilter != null && currentFilter.Kind == filter.Kind && currentFilter.Caption == filter.Caption;
                    // Clicking an item assigns SelectedFilter directly; no view model command is
                    // involved.
                    menuBuilder.AddToggleItem($"tbiFilter{i++}")
                        .WithIsChecked(selected)
                        .WithHeader(GetFilterCaptionWithCount(filter, getFilterTaskCount))
                        .WithCommand(new DelegateCommand(() => filters.SelectedFilter = filter));
                }
            };
        }
        #endregion

        #region work with NextTaskViewerViewModel

        /// <summary>
        /// Добавление меню настроек отображения задач
        /// </summary>
        public static void AddTaskDisplayOptions(IToolbarBuilder builder, INextTaskViewerViewModel vm, bool addSeparator = true)
        {
            // Optional separator, as in the other reusable adders.
            if (addSeparator)
            {
                builder.AddSeparator();
            }

            // A reduced version of the additional filters menu: caption hidden, and only the
            // grouping-collapse toggle, which is enabled while grouping is on.
            builder
                .AddMenuItem("tbiTasksDisplayOptions")
                .WithHeader(Resources.CommandTasksAdditionalFiltersSettings)
                .WithShowCaption(false)
                .WithIcon(Icons.Instance.FilterSettingsIcon)
                .SubmenuRequested += (o, e) =>
                {
                    // поле - скрывать группировки
                    e.Builder
                        .AddToggleItem("tbiShowTaskGroupingsCollapsed")
                        .WithIsChecked(vm.ShowTaskGroupingsCollapsed)
                            .WithIsEnabled(vm.IsGroupingEnabled)
                        .WithHeader(Resources.CommandShowTaskGroupingsCollapsed)
                        .WithCommand(vm.ShowTaskGroupingsCollapsedCommand);
                };
        }
        #endregion
        /// <summary>
        /// One mapper is shared by all calls; it turns attribute names, and types where given, into
        /// Lucene field names.
        /// </summary>
        private static readonly LucineFieldNameMapper LucineFieldMapper = new LucineFieldNameMapper();
        /// <summary>
        /// Fallback sort field, compared directly against SortingField.LuceneName values.
        /// </summary>
        private const string SORTING_DEFAULT_FIELD = "DObject.Created";
        private const ListSortDirection SORTING_DEFAULT_FIELD_DIRECTION = ListSortDirection.Descending;

        /// <summary>
        /// Example: a valid filter "Mine" whose callback returns 3 gives "Mine (3)". An invalid
        /// expression, a missing callback or a null count gives just the caption.
        /// </summary>
        private static string GetFilterCaptionWithCount(INextTaskFilterItem filter, Func<INextTaskFilterItem, int?> getFilterTaskCount)
        {
            if (!IsFilterExpressionValid(filter))
            {
                return filter.Caption;
            }

            var filterTaskCount = getFilterTaskCount?.Invoke(filter);
            if (!filterTaskCount.HasValue)
            {
                return filter.Caption;
            }

            return $"{filter.Caption} ({filterTaskCount.Value})";
        }

        /// <summary>
        /// A null filter, a null expression and an invalid expression all count as invalid.
        /// </summary>
        private static bool IsFilterExpressionValid(INextTaskFilterItem filter)
        {
            if (filter == null)
            {
                return false;
            }

            // "== true" turns a null result from the null-conditional into false.
            return filter.SearchExpression?.IsValid == true;
        }

        /// <summary>
        /// Upper limit passed to WithCaptionMaxWidth for the filter button's caption.
        /// </summary>
        private const double FilterCaptionMaxWidth = 160d;

        /// <summary>
        /// Получает соответствующий символ иконки сортировки
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        private static ImageSource GetSortIcon(ListSortDirection direction)
        {
            // Up arrow for Ascending, down arrow for Descending.
            return direction == ListSortDirection.Ascending
                ? Icons.Instance.UpArrowIcon
                : Icons.Instance.DownArrowIcon;
        }

        /// <summary>
        /// Returns the creation-date field plus all sortable attributes as one array ordered by
        /// title.
        /// </summary>
        private static IReadOnlyCollection<SortingField> GetSortableFields(INMetadata metadata)
        {
            var result = new List<SortingField>
            {
                new SortingField
                {
                    // The creation field is mapped by name alone, with no attribute type, unlike
                    // the attribute fields.
                    Name = "Created",
                    LuceneName = LucineFieldMapper.ToLuceneFieldName("Created"),
                    Title = Resources.CommandSortByCreatedDate,
                }
            };

            IReadOnlyCollection<SortingField> attributeFields = GetSortableAttributes(metadata);
            result.AddRange(attributeFields);

            // The result is ordered by title, so the creation field sits alphabetically among the
            // attributes. Equal titles keep the order GetSortableAttributes produced.
            return result.OrderBy(x => x.Title).ToArray();
        }

        private static IReadOnlyCollection<SortingField> GetSortableAttributes(INMetadata metadata)
        {
            // Only types whose name contains "task_" anywhere are scanned.
            INType[] metadataTaskTypes = metadata.Types.Where(x => x.Name.Contains("task_")).ToArray();
            // The outer key is the attribute name and the inner key the Lucene name. An attribute
            // with the same name but a different Lucene name in another type becomes a separate
            // field with the same title.
            var sortableTypeAttributes = new Dictionary<string, Dictionary<string, SortingField>>();
            foreach (INType type in metadataTaskTypes)
            {
                // Only attributes of the types accepted by IsSortingAllowedForAttribute are
                // considered.
                var allowedTaskAttributes = type.Attributes.Where(x => IsSortingAllowedForAttribute(x)).ToArray();
                foreach (INAttribute attribute in allowedTaskAttributes)
                {
                    if (!sortableTypeAttributes.ContainsKey(attribute.Name))
                    {
                        sortableTypeAttributes[attribute.Name] = new Dictionary<string, SortingField>();
                    }

                    // The Lucene name depends on both the attribute's name and its type.
                    var attributeLuceneName = LucineFieldMapper.ToLuceneFieldName(attribute.Name, attribute.Type);
                    Dictionary<string, SortingField> attributeInfo = sortableTypeAttributes[attribute.Name];
                    // Example: a DateTime "deadline" in types A and B maps to one Lucene name. It
                    // yields one field whose RelatedTaskTypes lists A's title, then B's.
                    if (attributeInfo.TryGetValue(attributeLuceneName, out SortingField knownSortingField))
                    {
                        // The type title is appended without a duplicate check, so two types with
                        // the same title list it twice.
                        knownSortingField.RelatedTaskTypes.Add(type.Title);
                        continue;
                    }

                    var sortingField = new SortingField
                    {
                        IsAttribute = true,
                        Title = attribute.Title,
                        Name = attribute.Name,
                        LuceneName = attributeLuceneName,
                        RelatedTaskTypes = new List<string>{ type.Title }
                    };

                    // First occurrence: the field starts with only this type's title in its list.
                    attributeInfo[attributeLuceneName] = sortingField;
                }
            }

            // The merged fields are ordered by title, then by how many types share them (more
            // first), then by Lucene name, which fixes the order of fields with equal titles.
            return sortableTypeAttributes.SelectMany(x => x.Value.Values)
                .OrderBy(x => x.Title)
                .ThenByDescending(x => x.RelatedTaskTypes.Count)
                .ThenBy(x => x.LuceneName)
                .ToArray();
        }

        /// <summary>
        /// Only Integer, Double, DateTime, String, Decimal and OrgUnit attributes can be sorted;
        /// every other type, including UserState, is excluded.
        /// </summary>
        private static bool IsSortingAllowedForAttribute(INAttribute attribute)
        {
            switch (attribute.Type)
            {
                case MAttrType.Integer:
                case MAttrType.Double:
                case MAttrType.DateTime:
                case MAttrType.String:
                case MAttrType.Decimal:
                case MAttrType.OrgUnit:
                    return true;
                default:
                    return false;
            }
        }
    }
}
