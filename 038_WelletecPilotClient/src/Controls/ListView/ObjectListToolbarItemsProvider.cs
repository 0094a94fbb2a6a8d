/*
 * Builds the object list's toolbar from a chain of extension methods on IToolbarBuilder, each
 * reading the list's menu model and adding buttons, toggles or submenus only when its conditions
 * hold, then returning the same builder so the calls can be chained. Most submenus are filled
 * lazily in a SubmenuRequested handler, so their contents are computed when the user opens them,
 * while the top-level item and its enabled state are fixed when the toolbar is built. Some checks
 * use the current parent node and others the selected nodes. AskPluginsForItems lets each
 * registered plugin toolbar add its own items through a wrapping builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.Client.TasksNext;
using IToolbarBuilder = Welletec.Pilot.VisualElements.Tools.IToolbarBuilder;
using static Welletec.Pilot.BimViewer.Tools.StringExtensions;

namespace Welletec.Pilot.Client.Controls.ListView
{
    static internal class ObjectListToolbarItemsProvider
    {
        public static IToolbarBuilder WithCreateSubmenu(this IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository)
        {
            // The Create menu works on the folder being viewed, not on the selection, and needs it
            // to be an object node.
            var contextNode = vm.CurrentParent as IObjectNodeViewModel;
            // Despite its name, this is true only when a parent node exists and is not in the
            // Deleted synchronization state; the guard below depends on that meaning.
            var isDeleted = contextNode != null && contextNode.SynchronizationState != SynchronizationState.Deleted;
            var title = Resources.CreateContextMenuCommand.Trim('.');

            // A missing or deleted parent still gets a Create item, but it is disabled and has no
            // submenu.
            if (contextNode == null || ! isDeleted)
            {
                builder.AddMenuItem("miCreate")
                    .WithIcon(Icons.Instance.CreateIcon)
                    .WithHeader(title)
                    .WithIsEnabled(false);
                return builder;
            }

            // Each child-type check below uses one access subject built from the current person.
            var person = repository.CurrentPerson();
            IAccessSubject subject = AccessSubject.ByPerson(person);

            var objectSecurity = repository.GetObjectSecurity();
            // Candidate types are the parent type's allowed children that the model shows; ToArray
            // runs the filter once here, so security is checked when the toolbar is built, not
            // when the submenu opens.
            var types = repository.GetTypes(contextNode.Type.Children)
                .Where(vm.IsTypeVisible)
                .Where(type =>
                {
                    // The type with exactly this name is dropped unless the client is an
                    // Enterprise or BIM edition.
                    if (type.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368" && !vm.IsEnterprise() && !vm.IsBim())
                        return false;
                    // The asynchronous create-permission check is waited on synchronously for each
                    // type; a type is kept only when the demand returns true.
                    return objectSecurity.DemandCreateAsync(contextNode.StorageItem?.Source, type.Id, subject).GetAwaiter().GetResult();
                })
                .ToArray();

            // With no creatable types the Create item is left out entirely, unlike the disabled
            // item shown for a deleted parent.
            if (!types.Any())
                return builder;

            var createMenuItem = builder.AddMenuItem("miCreate").WithHeader(title).WithIcon(Icons.Instance.CreateIcon);
            createMenuItem.SubmenuRequested += (s, e) =>
                {
                    // OrderBy on a bool puts false before true and is stable, so the type with Id
                    // 1 moves to the end and the rest keep their order; for Ids [1, 5, 7] the
                    // order becomes 5, 7, 1.
                    foreach (var type in types.OrderBy(x => x.Id == 1))
                        AddCreateType(e, vm, type, repository);
                };
            return builder;
        }

        public static IToolbarBuilder WithShowFilesOnDisk(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            var contextNode = vm.CurrentParent as IObjectNodeViewModel;
            // When the parent is not an object node, a null collection is passed on to both the
            // check and the command.
            var nodeViewModels = contextNode == null ? null : new INodeViewModel[] {contextNode};

            // The true flag marks this as the check for the viewed folder;
            // WithShowSelectedFilesOnDisk passes false for the selection.
            if (vm.CanShowMountedFiles(nodeViewModels, true))
                builder.AddButtonItem("miShowMountedFiles")
                    .WithCommand(vm.ShowMountedFilesCommand)
                    .WithCommandParameter(nodeViewModels);
            return builder;
        }

        public static IToolbarBuilder WithShowSelectedFilesOnDisk(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // The selection is read once, so the check and the command parameter refer to the same
            // array.
            var selectedNodesCore = vm.SelectedNodesCore;

            if (vm.CanShowMountedFiles(selectedNodesCore, false))
                builder.AddButtonItem("miShowMountedFiles")
                    .WithCommand(vm.ShowMountedFilesCommand)
                    .WithCommandParameter(selectedNodesCore);
            return builder;
        }

        public static IToolbarBuilder WithSortSubMenu(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            var contextNode = vm.CurrentParent as ISortableObjectNodeViewModel;

            // Sorting is offered only for a sortable node whose type can have children.
            if (contextNode == null || ! contextNode.Type.Children.Any())
                return builder;

            // A deleted node still shows the Sort item, but disabled and without a submenu.
            var isEnabled = contextNode.SynchronizationState != SynchronizationState.Deleted;

            // With no sort state the node is treated as ascending, so the item name becomes
            // "tbiSortAscending" and the ascending icon is shown.
            var direction = contextNode.SortState != null
                            ? contextNode.SortState.SortDirection
                            : ListSortDirection.Ascending;
            var sortMenuItem = builder.AddMenuItem("tbiSort" + direction)
                .WithHeader(Resources.MenuSort)
                .WithIcon(direction == ListSortDirection.Ascending ? Icons.Instance.AscSortIcon : Icons.Instance.SortIcon)
                .WithIsEnabled(isEnabled);

            if (! isEnabled)
                return builder;

            // The handler reads contextNode.SortState again when the submenu opens, so the items
            // reflect the state at that moment, while the header icon keeps the state from build
            // time.
            sortMenuItem.SubmenuRequested += (s, e) =>
                {
                    foreach (var sortProperty in MenuItemsProvider.SortProperties)
                    {
                        // The property that is currently sorted on gets an item named with the
                        // current direction and a parameter with InvertSortDirection of that
                        // direction, plus a direction icon.
                        if (contextNode.SortState != null && contextNode.SortState.PropertyName == sortProperty.Key.Name)
                        {
                            e.Builder.AddButtonItem("mi" + contextNode.SortState.SortDirection +
                                                    MenuItemsProvider.AsItemName(sortProperty.Key.Name))
                                .WithHeader(sortProperty.Value)
                                .WithCommand(vm.SortCommand)
                                .WithCommandParameter(new SortStateS(sortProperty.Key.Name,
                                                                     MenuItemsProvider.InvertSortDirection(
                                                                         contextNode.SortState.SortDirection)))
                                .WithIcon(MenuItemsProvider.GetSortIcon(contextNode.SortState.SortDirection));
                        }
                        else
                        {
                            // Every other property gets a plain item that always sorts ascending.
                            e.Builder.AddButtonItem("miAscending" + MenuItemsProvider.AsItemName(sortProperty.Key.Name))
                                .WithHeader(sortProperty.Value)
                                .WithCommand(vm.SortCommand)
                                .WithCommandParameter(new SortStateS(sortProperty.Key.Name, ListSortDirection.Ascending));
                        }
                    }
                };
            return builder;
        }

        public static IToolbarBuilder WithDocumentExplorerFilterCommands(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Without a filters model or with no filter items, no filter menu is added.
            if (vm.ObjectFiltersViewModel is null || !vm.ObjectFiltersViewModel.FilterItems.Any())
                return builder;

            // The header and hint show the selected filter's caption, and the menu is enabled only
            // when the current parent is the concrete ObjectNodeViewModel class.
            var filterMenu = builder
                             .AddMenuItem("tbiDocumentExplorerFilter")
                             .WithHeader(vm.ObjectFiltersViewModel.SelectedFilterItem.Caption)
                             .WithIcon(Icons.Instance.EmptyFilterIcon)
                             .WithIsEnabled(vm.CurrentParent is ObjectNodeViewModel)
                             .WithHint(string.Format(Resources.DocumentExplorerFiltersMenuHint, vm.ObjectFiltersViewModel.SelectedFilterItem.Caption));
            // Filter items are enumerated when the submenu opens, so filters added after the
            // toolbar was built still appear.
            filterMenu.SubmenuRequested += (s, e) =>
            {
                foreach (var filter in vm.ObjectFiltersViewModel.FilterItems)
                {
                    // Checked state compares captions, so two filters sharing the selected caption
                    // would both be checked.
                    var isChecked = filter.Caption == vm.ObjectFiltersViewModel.SelectedFilterItem.Caption;
                    // The item name is built from the caption, so filters whose captions map to
                    // the same XAML name get the same item name.
                    var name = $"mi_{filter.Caption.GetXamlName()}";
                    e.Builder
                     .AddToggleItem(name)
                     .WithIsChecked(isChecked)
                     .WithHeader(filter.Caption)
                     .WithCommand(vm.ApplyFilterCommand)
                     .WithCommandParameter(filter);
                }
            };
            return builder;
        }

        public static IToolbarBuilder WithPasteCommands(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Paste and paste-as-shortcut are checked independently, so either, both or neither
            // can appear.
            if (vm.ToolbarCanPaste())
                builder.AddButtonItem("miPaste").WithCommand(vm.ToolbarPasteCommand);

            if (vm.ToolbarCanPasteAsShortcut())
                builder.AddButtonItem("miPasteShortcut").WithCommand(vm.ToolbarPasteAsShortcutCommand);

            return builder;
        }

        public static IToolbarBuilder WithShowProperties(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Properties appear only for exactly one selected node that is not the root.
            if (vm.SelectedNodesCore.Length == 1 && !vm.SelectedNodesCore[0].IsRootNode())
                builder.AddButtonItem("miShowProperties")
                    .WithCommand(vm.ShowPropertiesCommand);
            return builder;
        }

        public static IToolbarBuilder WithShowSourceFileCommands(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Nothing is added when the selection cannot show a source file or when the client is
            // ECM.
            if (!vm.CanShowSourceFile(vm.SelectedNodesCore))
                return builder;

            if (vm.IsEcm()) return builder;

            // A non-null link kind means the selection already has a source link; null leads to
            // the offer to create a new link.
            var sourceFileLinkKind = vm.GetSourceFileLinkKind(vm.SelectedNodesCore);
            if (sourceFileLinkKind != null)
            {
                // The show-source button appears only for a single selection; its caption depends
                // on whether the link points to a file or a directory.
                if (vm.SelectedNodesCore.Length == 1)
                {
                    builder.AddButtonItem("miShowSourceFile")
                        .WithCommand(vm.ShowSourceFileCommand)
                        .WithHeader(sourceFileLinkKind == SourceItemKind.File
                                        ? Resources.ShowSourceFileCommandCaption
                                        : Resources.ShowSourceDirectoryCommandCaption)
                        .WithIcon(Icons.Instance.ShowSourceFileIcon);
                }
                // An existing link gets the update variant of the submenu (isNewLink false); a
                // missing link gets the link variant below.
                WithUpdateSourceFileSubmenu(builder, vm, false);
            }
            else
            {
                WithUpdateSourceFileSubmenu(builder, vm, true);
            }

            return builder;
        }

        public static IToolbarBuilder WithAttachToTaskCommands(this IToolbarBuilder builder, IObjectListMenuModel vm, ITaskTypesService taskTypesService)
        {
            // Attaching needs at least one selected node.
            if (!vm.SelectedNodesCore.Any())
                return builder;

            // The task and workflow menus are independent; each is added only when its root types
            // list is not empty.
            var parentTaskTypes = taskTypesService.RootTaskTypes;

            if (parentTaskTypes.Any())
            {
                var attachToTaskMenuItem =
                    builder
                        .AddMenuItem("miAttachToTask")
                        .WithHeader(Resources.AttachToTaskSubMenu)
                        .WithIcon(Icons.Instance.AttachIcon);
                attachToTaskMenuItem.SubmenuRequested += (s, a) =>
                    {
                        // Each root task type gets a button passing that type to the simple-task
                        // command, followed by templates filtered to task types and sent to the
                        // shared template command.
                        foreach (var type in parentTaskTypes)
                            a.Builder.AddButtonItem("miAttachTo" + type.Name.GetXamlName())
                                .WithHeader(type.Title)
                                .WithCommand(vm.AttachToSimpleTaskCommand)
                                .WithCommandParameter(type)
                                .WithIcon(ByteImageConverter.Convert(type.Icon));

                        TemplateFiller.AddTaskTemplates(a.Builder, vm.TaskTemplatesProvider, vm.Repository, x => x.IsTaskType(),
                            vm.ViewModelContext, vm.AttachToTemplateCommand);
                    };
            }

            var parentWorkflowTypes = taskTypesService.RootWorkflowTypes;

            if (parentWorkflowTypes.Any())
            {
                var attachToWorkflowMenuItem =
                    builder
                        .AddMenuItem("miAttachToWorkflow")
                        .WithHeader(Resources.AttachToWorkflowSubMenu)
                        .WithIcon(Icons.Instance.AttachIcon);
                attachToWorkflowMenuItem.SubmenuRequested += (s, a) =>
                    {
                        // Same pattern as the task submenu, with workflow types, the workflow
                        // command and templates filtered to workflow types.
                        foreach (var type in parentWorkflowTypes)
                            a.Builder.AddButtonItem("miAttachTo" + type.Name.GetXamlName())
                                .WithHeader(type.Title)
                                .WithCommand(vm.AttachToWorkflowCommand)
                                .WithCommandParameter(type)
                                .WithIcon(ByteImageConverter.Convert(type.Icon));

                        TemplateFiller.AddTaskTemplates(a.Builder, vm.TaskTemplatesProvider, vm.Repository, x => x.IsWorkflowType(),
                            vm.ViewModelContext, vm.AttachToTemplateCommand);
                    };
            }

            return builder;
        }

        public static IToolbarBuilder WithBuildReportCommands(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Reports need some client feature, exactly one item in both SelectedNodes and
            // SelectedNodesCore, and that item must be an object node.
            if (vm.ClientFeatures == ClientFeatures.None)
                return builder;
            if (vm.SelectedNodes.Length != 1)
                return builder;
            if (vm.SelectedNodesCore.Length != 1)
                return builder;
            if (!(vm.SelectedNodesCore[0] is IObjectNodeViewModel objectNodeViewModel))
                return builder;
            // Reports are found by the node's type name, ordered by name with NaturalComparer and
            // copied into an array, so the submenu lists the reports found at build time.
            var reports = vm.ReportsProvider.GetReportsForTypeName(objectNodeViewModel.Type.Name).OrderBy(x => x.Name, new NaturalComparer()).ToArray();
            if (!reports.Any())
                return builder;
            var buildReportMenu = builder.AddMenuItem("tbiBuildReportMenu")
                .WithHeader(Resources.BuildReport)
                .WithIcon(Icons.Instance.ReportsIcon);
            buildReportMenu.SubmenuRequested += (s, a) =>
                {
                    foreach (var reportObservingItem in reports)
                        a.Builder.AddButtonItem("tbiBuildReportName" + reportObservingItem.Name.GetXamlName())
                         .WithHeader(reportObservingItem.Name.EscapeAcceleratorInTitle())
                         .WithCommand(vm.BuildReportCommand)
                         .WithCommandParameter(reportObservingItem)
                         .WithIcon(ByteImageConverter.Convert(reportObservingItem.Type.Icon));
                };
            return builder;
        }

        public static IToolbarBuilder WithShowSharingSettings(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Sharing settings need a non-empty selection made only of object node view models;
            // any other node kind hides the button.
            if (vm.SelectedNodesCore.Any() && vm.SelectedNodesCore.All(x => x is IObjectNodeViewModel))
            {
                builder.AddButtonItem("miSharingSettings")
                    .WithCommand(vm.ShowSharingSettingsCommand)
                    .WithIcon(Icons.Instance.SharingSettingsIcon);
            }
            return builder;
        }

        public static IToolbarBuilder WithNotificationOptions(this IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository)
        {
            // Subscriptions need every selected node to be the concrete ObjectNodeViewModel class,
            // which is stricter than the interface check used for sharing.
            if (! vm.SelectedNodesCore.Any() || ! vm.SelectedNodesCore.All(n => n is ObjectNodeViewModel))
                return builder;

            // The current person's Id is the subscriber whose state is checked on each selected
            // object.
            var myId = repository.CurrentPerson().Id;
            switch (MenuItemsProvider.GetSubscriptionState(vm.SelectedNodesCore.OfType<IObjectNodeViewModel>().ToList(), repository, myId))
            {
            // With no subscriptions the subscribe button is shown.
            case SubscriptionState.None:
                builder.AddButtonItem("miSubscribeToChanges").WithCommand(vm.SubscribeToChangesCommand);
                break;
            // A mixed state offers an enabled unsubscribe button.
            case SubscriptionState.Mixed:
                builder.AddButtonItem("miUnsubscribeToChanges").WithCommand(vm.UnsubscribeToChangesCommand);
                break;
            // The All state shows the unsubscribe button but disabled.
            case SubscriptionState.All:
                builder.AddButtonItem("miUnsubscribeToChanges").WithCommand(vm.UnsubscribeToChangesCommand).WithIsEnabled(false);
                break;
            default:
                // Any other SubscriptionState value throws NotSupportedException, so a new enum
                // member must be handled here.
                throw new NotSupportedException();
            }
            return builder;
        }

        public static IToolbarBuilder WithAddToFavorites(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            if (vm.SelectedNodesCore.Any())
                builder.AddButtonItem("miAddToFavorites").WithCommand(vm.AddToFavoritesCommand);

            return builder;
        }

        public static IToolbarBuilder WithBatchPrinting(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Batch printing needs an Enterprise or BIM edition, the model's permission and a
            // non-empty selection.
            if (! (vm.IsEnterprise() || vm.IsBim()) || ! vm.CanBatchPrinting()) return builder;
            if (vm.SelectedNodesCore.Any())
            {
                builder.AddButtonItem("miBatchPrintingSelectedElemets")
                    .WithCommand(vm.BatchPrintingSelectedElementsCommand);
            }

            return builder;
        }

        public static IToolbarBuilder WithUpdateSourceFileSubmenu(this IToolbarBuilder builder, IObjectListMenuModel vm, bool isNewLink)
        {
            // This is checked again here because the method is also a public extension and can be
            // called without WithShowSourceFileCommands.
            if (vm.IsEcm()) return builder;
            // isNewLink picks the item name and header; the command and icon stay the same.
            var updateSourceFileMenuItem = builder.AddMenuItem(isNewLink ? "miLinkToSource" : "miUpdateLinkToSource")
                .WithHeader(isNewLink ? Resources.LinkToSourceMenuHeader : Resources.UpdateLinkToSourceMenuHeader)
                .WithIcon(Icons.Instance.SetSourceFileIcon);
            updateSourceFileMenuItem.SubmenuRequested += (s, a) =>
                {
                    // Both entries run UpdateSourceFileCommand; only the SourceItemKind parameter
                    // tells a file link from a directory link.
                    a.Builder.AddButtonItem("miAddSourceFile")
                        .WithHeader(isNewLink ? Resources.LinkToSourceFileCommandCaption : Resources.UpdateLinkToSourceFileCommandCaption)
                        .WithCommand(vm.UpdateSourceFileCommand)
                        .WithCommandParameter(SourceItemKind.File);
                    a.Builder.AddButtonItem("miAddSourceDirectory")
                        .WithHeader(isNewLink ? Resources.LinkToSourceDirectoryCommandCaption : Resources.UpdateLinkToSourceDirectoryCommandCaption)
                        .WithCommand(vm.UpdateSourceFileCommand)
                        .WithCommandParameter(SourceItemKind.Directory);
                };

            return builder;
        }

        public static IToolbarBuilder WithSendSubmenu(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // The Send menu is shown only when every selected item can have files.
            if (!SelectedItemsHelper.AllCanHaveFiles(vm.SelectedNodesCore))
                return builder;
            var sendMenuItem = builder.AddMenuItem("miSend")
                .WithHeader(Resources.Send)
                .WithIcon(Icons.Instance.SendIcon);

            sendMenuItem.SubmenuRequested += (s, a) =>
                {
                    // The command for saving to disk is chosen when the submenu opens: the
                    // document save when CanSaveDocument holds, otherwise the plain file save.
                    a.Builder.AddButtonItem("miToDisk")
                        .WithHeader(Resources.ToDisk)
                        .WithCommand(vm.CanSaveDocument() ? vm.SaveDocumentCommand : vm.SaveFileCommand);

                    a.Builder.AddButtonItem("miByEmail")
                        .WithHeader(Resources.ByEmail)
                        .WithCommand(vm.SendByEmailCommand);

                    // The separator divides the plain send targets from the save-as-image entry.
                    a.Builder.AddSeparator();

                    a.Builder.AddButtonItem("miToDiskAsImage")
                        .WithHeader(Resources.ToDiskAsImage)
                        .WithCommand(vm.SaveAsImageCommand);
                };
            return builder;
        }

        public static IToolbarBuilder WithOpenWithSubmenu(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            var selectedNodes = vm.SelectedNodesCore;
            // Open With needs exactly one selected node that is versionable and has current files;
            // the items themselves come from the command container.
            if (selectedNodes.Length != 1)
                return builder;
            var versionableObjectNodeViewModel = selectedNodes.First() as IVersionableObjectNodeViewModel;
            if (versionableObjectNodeViewModel == null || !versionableObjectNodeViewModel.CurrentFiles.Any())
                return builder;
            vm.OpenFileCommandContainer.BuildOpenWith(builder);

            return builder;
        }

        public static IToolbarBuilder WithCompareWith(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Compare is offered only when the selected objects are all XPS or PDF and there is at
            // most one.
            if (!SelectedItemsHelper.AllObjectsOfXpsOrPdfType(vm.SelectedNodesCore) || vm.SelectedNodesCore.Length > 1)
                return builder;

            // A null container adds nothing, and a node that is not versionable reaches the
            // container as null.
            vm.CompareWithContainer?.BuildCompareWith(builder, vm.SelectedNodesCore.FirstOrDefault() as IVersionableObjectNodeViewModel);
            return builder;
        }

        public static IToolbarBuilder WithUpdateBarcodeLabels(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // The barcode item needs both the per-object XPS/PDF request check and the model's own
            // check.
            if (!SelectedItemsHelper.CanAddRequestToAllObjectsOfXpsOrPdfType(vm.SelectedNodesCore))
                return builder;
            if (vm.CanUpdateBarcodeLabels())
                builder.AddButtonItem("miUpdateBarcodeLabels")
                    .WithHeader(Resources.UpdateTextBlocks)
                    .WithIcon(Icons.Instance.UpdateBarcodeLabelsIcon)
                    .WithCommand(vm.UpdateBarcodeLabelsCommand);
            return builder;
        }

        public static IToolbarBuilder WithExport(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // MenuItemsProvider.CanExport decides this; the button runs the project save command.
            if (!MenuItemsProvider.CanExport(vm))
                return builder;
            builder.AddButtonItem("miExport").WithCommand(vm.SaveProjectCommand);
            return builder;
        }

        public static IToolbarBuilder WithCut(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            if (vm.CanShowCutMenu())
                builder.AddButtonItem("miCut").WithCommand(vm.CutCommand);

            return builder;
        }

        public static IToolbarBuilder WithRestoreToOriginalLocation(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Restoring needs a non-empty selection as well as the model's permission.
            if (vm.SelectedNodesCore.Any() && vm.CanRestoreToOriginalLocation())
            {
                builder.AddButtonItem("miRestoreToOriginalLocation").WithCommand(vm.RestoreToOriginalLocationCommand);
            }
            return builder;
        }

        public static IToolbarBuilder WithCopy(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            if (vm.CanShowCopyMenu())
                builder.AddButtonItem("miCopy").WithCommand(vm.CopyCommand);

            return builder;
        }

        public static IToolbarBuilder WithDelete(this IToolbarBuilder builder, IObjectListMenuModel vm, string customHeader = "")
        {
            if (vm.CanShowDeleteMenu())
            {
                var toolbarButtonItemBuilder = builder.AddButtonItem("miDelete").WithCommand(vm.DeleteCommand);
                // Null or empty customHeader keeps the item's default header; any other text
                // replaces it.
                if (!string.IsNullOrEmpty(customHeader))
                {
                    toolbarButtonItemBuilder.WithHeader(customHeader);
                }
            }

            return builder;
        }

        public static IToolbarBuilder WithFreezing(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // Freeze takes priority, so at most one of freeze and unfreeze is shown, and none if
            // neither check passes.
            if (vm.CanShowFreeze())
            {
                builder.AddButtonItem("miFreeze").WithCommand(vm.FreezeCommand);
            }
            else if (vm.CanShowUnfreeze())
            {
                builder.AddButtonItem("miUnfreeze").WithCommand(vm.UnfreezeCommand);
            }
            return builder;
        }

        /// <summary>
        /// Neither the list's model nor any command or dialog of the client assigns a state to a
        /// document version, so there is no command for this item and none is added.
        /// </summary>
        public static IToolbarBuilder WithAssignStateToVersion(this IToolbarBuilder builder, IObjectListMenuModel vm, IProjectionsRepository repository)
        {
            // The parameters are accepted but not read, and the builder comes back unchanged.
            return builder;
        }

        public static IToolbarBuilder WithRegister(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // CanExecute is called with a null parameter when the toolbar is built, so the item is
            // left out when the command cannot run then.
            if (vm.RegisterCommand.CanExecute(null))
                builder.AddButtonItem("miRegister").WithCommand(vm.RegisterCommand);
            return builder;
        }

        public static IToolbarBuilder AskPluginsForItems<T>(this IToolbarBuilder builder, IObjectListMenuModel vm, Func<IEnumerable<PluginDataObject>, bool, IEnumerable<PluginDataObject>, T> createContext)
        {
            // All IToolbar<T> services registered with the extensions observer are collected; with
            // none, no context is built.
            var toolbar = vm.ExtensionsObserver.GetService<IToolbar<T>>().ToArray();
            if (! toolbar.Any())
                return builder;
            var showSubItemsContext = vm.IsSubItemsVisible;
            var objects = ObjectsViewModel.GetSelectedStorageItem(vm.SelectedNodes);
            var shortcuts = ObjectsViewModel.GetSelectedShortCuts(vm.SelectedNodes);
            // One context is built from the selection and shared by all plugins; null object or
            // shortcut lists become empty arrays, and the Select calls are deferred, so
            // DataObjects.Create runs each time a consumer enumerates them.
            var context =
                createContext(
                    objects == null ? Array.Empty<PluginDataObject>() : objects.Select(DataObjects.Create),
                    showSubItemsContext,
                    shortcuts == null ? Array.Empty<PluginDataObject>() : shortcuts.Select(DataObjects.Create));

            foreach (var item in toolbar)
            {
                // Each plugin gets its own wrapping builder, which is disposed as soon as that
                // plugin's Build returns.
                using (var pluginToolbarBuilder = new PluginToolbarBuilder<T>(builder, item, context))
                    item.Build(pluginToolbarBuilder, context);
            }

            return builder;
        }

        private static void AddCreateType(SubmenuRequestedEventArgs e, IObjectListMenuModel vm, INType type, IProjectionsRepository repository, string stringFormat = "{0}")
        {
            // The parent is read from the model when the submenu opens, so the command parameter
            // uses the parent current at that moment.
            var parent = vm.CurrentParent as IObjectNodeViewModel;
            var parameter = new CreateNodeCommandParameter(type.Id, parent);
            var title = type.Title;
            // The type with Id 1, sorted last by WithCreateSubmenu, gets a separator before it and
            // the smart-folder title instead of its own.
            if (type.Id == 1)
            {
                e.Builder.AddSeparator();
                title = Resources.SmartFolder;
            }

            // stringFormat wraps the title, and the default "{0}" leaves it unchanged; the icon is
            // resolved against the repository's current metadata version.
            e.Builder.AddButtonItem("miCreate" + type.Name.GetXamlName())
                .WithHeader(string.Format(stringFormat, title))
                .WithCommandParameter(parameter)
                .WithCommand(vm.CreateNodeCommand)
                .WithIcon(TypeIconConverter.Convert(type, repository.GetMetadataVersion()));
        }
    }
}
