/*
 * Builds object context menus through extension methods on ObjectsMenuBuildingContext that can be
 * chained. Each With... method reads the selection and flags from menu.Model and decides whether
 * its items apply. If they do, it adds items or submenus bound to the model's commands, then
 * returns the same context for the next call. Callers choose which sections appear, and in what
 * order, by the chain they write; the methods add their own separators. The sort, subscription and
 * export checks are public helpers that the builders use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Client.Controls.Commands;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Images;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using static Welletec.Pilot.BimViewer.Tools.StringExtensions;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    /// <summary>
    /// Static holder for the extension methods; it keeps no per-menu state, only the two constants
    /// and the shared SortProperties table.
    /// </summary>
    static class MenuItemsProvider
    {
        /// <summary>
        /// Type id that the Create submenu treats specially: it is listed last, preceded by a
        /// separator, and shown with the smart folder title and icon instead of its own.
        /// </summary>
        const int SMART_FOLDER_TYPE_ID = 1;
        /// <summary>
        /// Name of the report object type; the Create submenu hides this type unless the model
        /// reports an Enterprise or Bim edition.
        /// </summary>
        const string REPORT_TYPE_NAME = "Report_6088AF81-061E-456E-9225-CF65B7B25368";

        // Separator
        public static ObjectsMenuBuildingContext Separator(this ObjectsMenuBuildingContext menu)
        {
            // Returns the same context so a separator can sit anywhere in a fluent chain.
            menu.AddSeparator();
            return menu;
        }

        // --- CREATE ---

        public static ObjectsMenuBuildingContext WithCreateSubmenu(this ObjectsMenuBuildingContext menu, string customCreateHeader = null)
        {
            // With sub-items hidden, nothing is added, not even the disabled placeholder below.
            if (!menu.Model.IsSubItemsVisible)
                return menu;
            var selectedNodesArray = menu.Model.SelectedNodes;
            // A node is used only when exactly one item is selected and it is an object node; a
            // multiple selection or a non-object node leaves contextNode null.
            var contextNode = selectedNodesArray.Length == 1 ? selectedNodesArray[0] as IObjectNodeViewModel : null;

            // Objects still in the Local synchronization state are not offered creation of
            // children.
            bool isNodeInSync = contextNode != null && contextNode.SynchronizationState != SynchronizationState.Local;

            var createHeader = string.IsNullOrEmpty(customCreateHeader) ? Resources.CreateContextMenuCommand : customCreateHeader;

            // Check if parameters are valid
            if (contextNode == null || !isNodeInSync)
            {
                // Without a usable parent the Create item still appears, but disabled and without
                // a submenu.
                menu.AddItem("miCreate").WithHeader(createHeader).WithIsEnabled(false);
                return menu;
            }

            var repository = menu.Repository;

            // Filter object types - show only allowed
            var currentPerson = repository.CurrentPerson();
            var subject = AccessSubject.ByPerson(currentPerson);
            var objectSecurity = repository.GetObjectSecurity();
            // Candidates are the child types allowed by the parent's type, narrowed to those the
            // model shows and those the current person may create under this parent. The security
            // check runs once per type, blocking on its task until it completes.
            var types = repository.GetTypes(contextNode.Type.Children).Where(menu.Model.IsTypeVisible)
                                                             .Where(type =>
                                                             {
                                                                // For example, the report type on an edition that is
                                                                // neither Enterprise nor Bim is filtered out before
                                                                // any security call is made.
                                                                if (type.Name == REPORT_TYPE_NAME 
                                                                    && !menu.Model.IsEnterprise() && !menu.Model.IsBim())
                                                                {
                                                                    return false;
                                                                }
                                                                return objectSecurity
                                                                .DemandCreateAsync(contextNode.StorageItem?.Source, type.Id, subject)
                                                                .GetAwaiter().GetResult();
                                                             })
                                                             .ToArray();

            // When every child type is filtered out, no Create item appears at all, unlike the
            // disabled placeholder above.
            if (!types.Any())
            {
                return menu;
            }

            var createMenu = menu.AddItem("miCreate")
                        .WithHeader(createHeader)
                        .WithIsEnabled(types.Any())
                        .CreateSubMenu();

            // OrderBy on a boolean key puts false first, so the smart folder type (key true) goes
            // last. The other types keep their repository order because LINQ OrderBy is stable.
            foreach (var type in types.OrderBy(x => x.Id == SMART_FOLDER_TYPE_ID))
            {
                // Items go into the submenu, while the top-level context is passed along for its
                // model and selection.
                createMenu.WithCreateType(menu, type);
            }

            return menu;
        }

        /// <summary>
        /// Adds one Create item to a submenu builder. The parent context supplies the selection and
        /// CreateNodeCommand, and it is returned so the chain continues on the top-level menu.
        /// </summary>
        public static ObjectsMenuBuildingContext WithCreateType(this IContextMenuBuilder menu, ObjectsMenuBuildingContext parent,
                                                                INType type, string stringFormat = "{0}")
        {
            var selectedNodesArray = parent.Model.SelectedNodes;
            // Same single-object rule as in WithCreateSubmenu; with several nodes selected the
            // parameter carries a null parent node.
            var contextNode = selectedNodesArray.Length == 1 ? selectedNodesArray[0] as IObjectNodeViewModel : null;

            // The command parameter pairs the type id with the parent node under which the new
            // object is created.
            var param = new CreateNodeCommandParameter(type.Id, contextNode);
            string name = type.Title;
            byte[] icon = type.Icon;
            if (type.Id == SMART_FOLDER_TYPE_ID)
            {
                // The separator is added just before the smart folder item, which
                // WithCreateSubmenu sorts last, so it divides that item from the ordinary types.
                menu.AddSeparator();
                name = Resources.SmartFolder;
                icon = ClientIcons.SmartFolderIcon;
            }
            // The item name is derived from the type name through GetXamlName. stringFormat wraps
            // the title, so with the default "{0}" the header is the title itself.
            menu.AddItem("miCreate" + type.Name.GetXamlName())
                .WithHeader(string.Format(stringFormat, name))
                .WithCommandParameter(param)
                .WithCommand(parent.Model.CreateNodeCommand)
                .WithIcon(ByteImageConverter.Convert(icon));

            return parent;
        }

        // --- SORT ---

        public static readonly Dictionary<PropertyDescription, string> SortProperties = new Dictionary<PropertyDescription, string>
        {
            { PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.Title), Resources.SortByAttributeCaption },
            { PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.Created), Resources.SortByCreationDateCaption },
            { PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.ModifiedDate), Resources.SortByDateModifiedCaption },
            { PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.Author), Resources.SortByAuthorCaption }
        };

        /// <summary>
        /// Sort submenu for a single sortable object node that has children; the currently sorted
        /// property toggles its direction, and the others start ascending.
        /// </summary>
        public static ObjectsMenuBuildingContext WithSortableObjectNodeSortSubmenu(this ObjectsMenuBuildingContext menu)
        {
            if (!menu.Model.IsSubItemsVisible)
                return menu;
            var selectedNodesArray = menu.Model.SelectedNodes;
            // Only a single selected sortable object node qualifies; anything else adds nothing.
            var currentNode = selectedNodesArray.Length == 1 ? selectedNodesArray[0] as ISortableObjectNodeViewModel : null;
            // A node without children has nothing to sort, so no Sort item is added.
            if (currentNode == null || !currentNode.HasChildren)
                return menu;

            var isNodeInSync = currentNode.SynchronizationState != SynchronizationState.Local;
            // A node with no sort state yet is treated as ascending for the item name and header
            // icon.
            var currentSortDirection = currentNode.SortState?.SortDirection ?? ListSortDirection.Ascending;
            // The item name includes the current direction, for example "miSortDescending".
            var sortMenu = menu.AddItem("miSort" + currentSortDirection.ToString())
                .WithHeader(Resources.MenuSort)
                .WithIcon(currentSortDirection == ListSortDirection.Ascending ? Icons.Instance.AscSortIcon : Icons.Instance.SortIcon)
                .WithIsEnabled(isNodeInSync)
                .CreateSubMenu();

            // For nodes still Local, the Sort item stays visible but disabled, with an empty
            // submenu.
            if (!isNodeInSync)
                return menu;

            foreach (var pair in SortProperties)
            {
                // The property matched by name against the node's sort state sends the opposite
                // direction and shows an arrow for the current one. Example: when sorted by Title
                // ascending, the Title item sends Title descending and shows the up arrow.
                if (currentNode.SortState != null && currentNode.SortState.PropertyName == pair.Key.Name)
                {
                    sortMenu
                        .AddItem("mi" + currentNode.SortState.SortDirection.ToString() + pair.Key.Name)
                        .WithHeader(pair.Value)
                        .WithCommand(menu.Model.SortCommand)
                        .WithCommandParameter(new SortStateS(pair.Key.Name, InvertSortDirection(currentNode.SortState.SortDirection)))
                        .WithIcon(GetSortIcon(currentNode.SortState.SortDirection));
                }
                else
                {
                    // Every other property sends ascending and carries no icon.
                    sortMenu
                        .AddItem("miAscending" + AsItemName(pair.Key.Name))
                        .WithHeader(pair.Value)
                        .WithCommand(menu.Model.SortCommand)
                        .WithCommandParameter(new SortStateS(pair.Key.Name, ListSortDirection.Ascending));
                }
            }

            return menu;
        }

        /// <summary>
        /// Sort submenu for a single sortable item. The offered properties depend on the node's
        /// runtime type, and sorting goes through the node's own SortCommand rather than the
        /// model's.
        /// </summary>
        public static ObjectsMenuBuildingContext WithSortableItemsSortSubMenu(this ObjectsMenuBuildingContext menu)
        {
            if (!menu.Model.IsSubItemsVisible)
                return menu;

            // Unlike the object-node version, there is no children or synchronization check here.
            var currentNode = SelectedItemsHelper.IsOneSelected(menu.Model.SelectedNodes) ? menu.Model.SelectedNodes[0] as ISortableItemViewModel : null;
            if (currentNode == null)
                return menu;

            var currentSortDirection = currentNode.SortState?.SortDirection ?? ListSortDirection.Ascending;
            var sortMenu = menu.AddItem("miSort" + currentSortDirection.ToString())
                .WithHeader(Resources.MenuSort)
                .WithIcon(currentSortDirection == ListSortDirection.Ascending ? Icons.Instance.AscSortIcon : Icons.Instance.SortIcon)
                .CreateSubMenu();

            // The node's runtime type and the current person choose which properties are offered.
            var sortProperties = GetSearchItemViewModelSortPropertiesDescriptions(currentNode.GetType(), menu.Repository.CurrentPerson());
            foreach (var pair in sortProperties)
            {
                if (currentNode.SortState != null && currentNode.SortState.PropertyName == pair.Key.Name)
                {
                    // Same toggle rule as for object nodes; here the property name also passes
                    // through AsItemName for the item name.
                    sortMenu
                        .AddItem("mi" + currentNode.SortState.SortDirection.ToString() + AsItemName(pair.Key.Name))
                        .WithHeader(pair.Value)
                        .WithCommand(currentNode.SortCommand)
                        .WithCommandParameter(new SortStateS(pair.Key.Name, InvertSortDirection(currentNode.SortState.SortDirection)))
                        .WithIcon(GetSortIcon(currentNode.SortState.SortDirection));
                }
                else
                {
                    sortMenu
                        .AddItem("miAscending" + AsItemName(pair.Key.Name))
                        .WithHeader(pair.Value)
                        .WithCommand(currentNode.SortCommand)
                        .WithCommandParameter(new SortStateS(pair.Key.Name, ListSortDirection.Ascending));
                }
            }

            return menu;
        }

        /// <summary>
        /// Chooses sort properties by exact runtime type. The favorites root gets its own two
        /// properties, and the recycle bin gets deletion properties plus the common ones. Every
        /// other type gets only creation date and author.
        /// </summary>
        public static Dictionary<PropertyDescription, string> GetSearchItemViewModelSortPropertiesDescriptions(Type nodeType, INPerson currentPerson)
        {
            var descriptions = new Dictionary<PropertyDescription, string>();
            // Exact type equality is used, so subclasses of these view models fall through to the
            // common set.
            if (nodeType == typeof(FavoritesRootNodeViewModel))
            {
                // Favorites are sorted by their Index, captioned as the date they were added.
                descriptions.Add(PropertyDescription.FromPropExpression((IFavoritesNodeViewModel x) => x.Index), Resources.SortByAddedDateCaption);
                descriptions.Add(PropertyDescription.FromPropExpression((INodeViewModel x) => x.Title), Resources.SortByAttributeCaption);
                // Returns early so the favorites root does not also get creation date and author.
                return descriptions;
            }

            if (nodeType == typeof(RecycleBinViewModel))
            {
                descriptions.Add(PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.DeleteDate), Resources.SortByDeleteDateCaption);
                // The deleting user is offered only to an administrator; a null person counts as
                // non-admin.
                if (currentPerson != null && currentPerson.IsAdmin)
                    descriptions.Add(PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.DeleteUserName), Resources.SortByDeletePerson);
            }

            // Reached by the recycle bin and by every type other than the favorites root.
            descriptions.Add(PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.Created), Resources.SortByCreationDateCaption);
            descriptions.Add(PropertyDescription.FromPropExpression((IObjectNodeViewModel x) => x.Author), Resources.SortByAuthorCaption);
            return descriptions;
        }

        // --- COMPARE WITH ---

        public static ObjectsMenuBuildingContext WithCompareWith(this ObjectsMenuBuildingContext menu)
        {
            // Comparison applies only when a single selected object is of XPS or PDF type.
            if (!SelectedItemsHelper.AllObjectsOfXpsOrPdfType(menu.Model.SelectedNodes) || menu.Model.SelectedNodes.Length > 1)
            {
                return menu;
            }
            // A model without a compare container adds nothing; the node is passed as versionable,
            // or as null if it is not one.
            menu.Model.CompareWithContainer?.BuildCompareWith(menu, menu.Model.SelectedNodes.FirstOrDefault() as IVersionableObjectNodeViewModel);

            return menu;
        }

        // --- UPDATE BARCODE LABELS ---

        public static ObjectsMenuBuildingContext WithUpdateBarcodeLabels(this ObjectsMenuBuildingContext menu)
        {
            // Both checks must pass: every selected object can take a request, and the model
            // allows updating barcode labels.
            if (SelectedItemsHelper.CanAddRequestToAllObjectsOfXpsOrPdfType(menu.Model.SelectedNodes) && menu.Model.CanUpdateBarcodeLabels())
            {
                menu.AddItem("miUpdateBarcodeLabels").WithHeader(Resources.UpdateTextBlocks).WithCommand(menu.Model.UpdateBarcodeLabelsCommand);
            }
            return menu;
        }


        // --- ATTACH TO ... ---

        public static ObjectsMenuBuildingContext WithAttachTo(this ObjectsMenuBuildingContext menu)
        {
            // ClientFeatures.None turns this section off; the report and notification builders use
            // the same guard.
            if (menu.Model.ClientFeatures == ClientFeatures.None)
                return menu;

            // Each of the two submenus appears only when its list of root types is non-empty.
            var rootTaskTypes = menu.TaskTypesService.RootTaskTypes;
            if (rootTaskTypes.Any())
            {
                var attachToTaskMenu = menu.AddItem("miAttachToSimpleTask")
                   .WithHeader(Resources.AttachToTaskSubMenu)
                   .CreateSubMenu();
                foreach (var taskType in rootTaskTypes)
                {
                    // Each task type becomes an item whose command parameter is the type itself,
                    // consumed by AttachToSimpleTaskCommand.
                    attachToTaskMenu.AddItem("miAttachTo" + taskType.Name.GetXamlName())
                                .WithHeader(taskType.Title)
                                .WithCommand(menu.Model.AttachToSimpleTaskCommand)
                                .WithCommandParameter(taskType)
                                .WithIcon(ByteImageConverter.Convert(taskType.Icon));
                }

                // Templates follow the types, filtered to task types; they share
                // AttachToTemplateCommand with the workflow submenu below.
                TemplateFiller.AddTaskTemplates(attachToTaskMenu, menu.Model.TaskTemplatesProvider, menu.Model.Repository,
                                                x => x.IsTaskType(), menu.Model.ViewModelContext, menu.Model.AttachToTemplateCommand);
            }

            var rootWorkflowTypes = menu.TaskTypesService.RootWorkflowTypes;
            if (rootWorkflowTypes.Any())
            {
                var attachToWorkflowMenu = menu.AddItem("miAttachToWorkflow")
                    .WithHeader(Resources.AttachToWorkflowSubMenu)
                    .CreateSubMenu();
                foreach (var taskType in rootWorkflowTypes)
                {
                    // Same pattern as the task submenu, but these items go to
                    // AttachToWorkflowCommand.
                    attachToWorkflowMenu.AddItem("miAttachTo" + taskType.Name.GetXamlName())
                        .WithHeader(taskType.Title)
                        .WithCommand(menu.Model.AttachToWorkflowCommand)
                        .WithCommandParameter(taskType)
                        .WithIcon(ByteImageConverter.Convert(taskType.Icon));
                }

                // Only templates of workflow types are added here.
                TemplateFiller.AddTaskTemplates(attachToWorkflowMenu, menu.Model.TaskTemplatesProvider, menu.Model.Repository,
                                                x => x.IsWorkflowType(), menu.Model.ViewModelContext, menu.Model.AttachToTemplateCommand);
            }
            return menu;
        }

        // --- BUILD REPORT ---

        public static ObjectsMenuBuildingContext WithBuildReport(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.ClientFeatures == ClientFeatures.None)
                return menu;

            // Reports are offered only when exactly one node is selected.
            if (menu.Model.SelectedNodes.Length != 1)
            {
                return menu;
            }

            // Collects the distinct type names of the selected object nodes; a non-object node
            // yields zero names and is rejected below.
            var types = menu.Model.SelectedNodes.OfType<IObjectNodeViewModel>().Select(x => x.Type.Name).Distinct().ToArray();
            if (types.Count() != 1)
            {
                return menu;
            }
            // Reports are sorted by name with NaturalComparer and materialized once, so the
            // submenu callback reuses this array.
            var reports = menu.Model.ReportsProvider.GetReportsForTypeName(types[0]).OrderBy(x => x.Name, new NaturalComparer()).ToArray();
            if (!reports.Any())
            {
                return menu;
            }
            // No item appears when the type has no reports.
            menu.AddItem("miBuildReportMenu")
                .WithHeader(Resources.BuildReport)
                .CreateSubMenu(item =>
                {
                    // The callback clears the submenu before filling it, so each run starts from
                    // an empty list instead of adding duplicates.
                    item.Clear();
                    foreach (var report in reports)
                    {
                        // Report names are escaped for accelerator characters in the header, while
                        // the raw name feeds the item name.
                        item.AddItem("miBuildReportName" + report.Name.GetXamlName())
                            .WithHeader(report.Name.EscapeAcceleratorInTitle()).WithCommand(menu.Model.BuildReportCommand)
                            .WithCommandParameter(report)
                            .WithIcon(ByteImageConverter.Convert(report.Type.Icon));
                    }
                });
            return menu;
        }

        // --- CREATE CHAT ---
        public static ObjectsMenuBuildingContext WithCreateChat(this ObjectsMenuBuildingContext menu)
        {
            // Added unconditionally and followed by a separator.
            menu.AddItem("miCreateChat").WithCommand(menu.Model.CreateObjectChatCommand);
            menu.Separator();
            return menu;
        }


        // --- ADD TO FAVORITES ---
        public static ObjectsMenuBuildingContext WithAddToFavorites(this ObjectsMenuBuildingContext menu)
        {
            // Added unconditionally; the command gets no explicit parameter.
            menu.AddItem("miAddToFavorites").WithCommand(menu.Model.AddToFavoritesCommand);
            return menu;
        }

        // --- DELETE FROM FAVORITES ---
        public static ObjectsMenuBuildingContext WithDeleteFromFavorites(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodesArray = menu.Model.SelectedNodes;
            // The whole selection array becomes the parameter, as captured when the menu is built.
            menu.AddItem("mniDeleteFromFavorites").WithCommand(menu.Model.DeleteFromFavoritesCommand).WithCommandParameter(selectedNodesArray);

            return menu;
        }

         // --- SEND TO ... ---

        public static ObjectsMenuBuildingContext WithSendSubmenu(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodesArray = menu.Model.SelectedNodes;

            // The Send section is framed by separators on both sides, even when neither the
            // submenu nor the merger item is added.
            menu.AddSeparator();

            // The Send submenu requires that every selected node can have files.
            if (SelectedItemsHelper.AllCanHaveFiles(menu.Model.SelectedNodes))
            {
                var sendMenu = menu.AddItem("miSend").WithHeader(Resources.Send).CreateSubMenu();
                // To disk uses the document-saving command when the model can save documents,
                // otherwise the file-saving command.
                sendMenu.AddItem("miToDisk").WithHeader(Resources.ToDisk).WithCommand(menu.Model.CanSaveDocument() ? menu.Model.SaveDocumentCommand : menu.Model.SaveFileCommand);
                sendMenu.AddItem("miByEmail").WithHeader(Resources.ByEmail).WithCommand(menu.Model.SendByEmailCommand);


                sendMenu.AddSeparator();
             
                sendMenu.AddItem("miToDiskAsImage").WithHeader(Resources.ToDiskAsImage).WithCommand(menu.Model.SaveAsImageCommand);


                if (selectedNodesArray.Length == 1)
                {
                    // Open With goes to the top-level menu, not the Send submenu, and only for one
                    // versionable object that has current files.
                    var versionableObj = selectedNodesArray.First()  as IVersionableObjectNodeViewModel;
                    if (versionableObj != null && versionableObj.CurrentFiles.Any())
                        menu.Model.OpenFileCommandContainer.BuildOpenWith(menu);
                }

            }



            // ClientFeatures is compared by order: levels above DocumentMerger qualify, but
            // DocumentMerger itself does not. Selections containing a smart folder are also
            // excluded.
            if (menu.Model.ClientFeatures > ClientFeatures.DocumentMerger && !SelectedItemsHelper.ContainsSmartFolder(menu.Model.SelectedNodes))
            {
                menu.AddItem("miSendToXpsMerger").WithHeader(Resources.SendToDocumentMerger).WithCommand(menu.Model.SendToDocumentMergerCommand);
            }

            menu.AddSeparator();

            return menu;
        }

        /// <summary>
        /// Send submenu for reports with no conditions; both commands receive the selection
        /// explicitly.
        /// </summary>
        public static ObjectsMenuBuildingContext WithSendReportSubmenu(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodes = menu.Model.SelectedNodes;
            var submenu = menu.AddItem("miSend").WithHeader(Resources.Send).CreateSubMenu();
            submenu.AddItem("miToDisk").WithHeader(Resources.ToDisk).WithCommand(menu.Model.SaveFileCommand).WithCommandParameter(selectedNodes);
            submenu.AddItem("miByEmail").WithHeader(Resources.ByEmail).WithCommand(menu.Model.SendByEmailCommand).WithCommandParameter(selectedNodes);

            return menu;
        }

        // --- SHOW MOUNTED FILES ---

        public static ObjectsMenuBuildingContext WithShowMountedFiles(this ObjectsMenuBuildingContext menu)
        {
            // The model decides from the selection and from whether sub-items are visible.
            if (!menu.Model.CanShowMountedFiles(menu.Model.SelectedNodes, menu.Model.IsSubItemsVisible))
                return menu;

            // Separators on both sides set the item apart from its neighbours.
            menu.Separator();
            menu.AddItem("miShowMountedFiles").WithCommand(menu.Model.ShowMountedFilesCommand).WithCommandParameter(menu.Model.SelectedNodes);
            menu.Separator();

            return menu;
        }

        // --- SOURCEFILE MANAGEMENT ---

        public static ObjectsMenuBuildingContext WithSourceFileManagement(this ObjectsMenuBuildingContext menu)
        {
            // Hidden when the model cannot show a source file for this selection, and also in the
            // ECM edition.
            if(!menu.Model.CanShowSourceFile(menu.Model.SelectedNodes))
                return menu;
            if(menu.Model.IsEcm())
                return menu;

            var selectedNodesArray = menu.Model.SelectedNodes;
            // Builds the link submenu in one of two wordings: isNewLink true gives the
            // link-to-source headers, false the update-link ones. Both items use
            // UpdateSourceFileCommand and differ only in their SourceItemKind parameter.
            var addLinkMenuAction = new Action<ObjectsMenuBuildingContext, IContextMenuModel, bool>((m, vm, isNewLink) =>
            {
                var updateLink = m.AddItem(isNewLink ? "miLinkToSource" : "miUpdateLinkToSource")
                                  .WithHeader(isNewLink ? Resources.LinkToSourceMenuHeader : Resources.UpdateLinkToSourceMenuHeader)
                                  .WithIcon(Icons.Instance.SetSourceFileIcon)
                                  .CreateSubMenu();
                updateLink.AddItem("miAddSourceFile")
                          .WithHeader(isNewLink ? Resources.LinkToSourceFileCommandCaption : Resources.UpdateLinkToSourceFileCommandCaption)
                          .WithCommand(vm.UpdateSourceFileCommand)
                          .WithCommandParameter(SourceItemKind.File);
                updateLink.AddItem("miAddSourceDirectory")
                          .WithHeader(isNewLink ? Resources.LinkToSourceDirectoryCommandCaption : Resources.UpdateLinkToSourceDirectoryCommandCaption)
                          .WithCommand(vm.UpdateSourceFileCommand)
                          .WithCommandParameter(SourceItemKind.Directory);
            });

            // A null link kind means the selection has no source link yet.
            var selectedObjectsLinkKind = menu.Model.GetSourceFileLinkKind(selectedNodesArray);
            if (selectedObjectsLinkKind != null)
            {
                // Show source is offered only for a single node, worded for a file or a directory
                // according to the link kind.
                if(selectedNodesArray.Length == 1)
                {
                    menu.AddItem("miShowSourceFile").WithCommand(menu.Model.ShowSourceFileCommand)
                           .WithHeader(selectedObjectsLinkKind == SourceItemKind.File ? Resources.ShowSourceFileCommandCaption : Resources.ShowSourceDirectoryCommandCaption)
                           .WithIcon(Icons.Instance.ShowSourceFileIcon);
                }
                // Already-linked objects get the update wording.
                addLinkMenuAction(menu, menu.Model, false);
            }
            else
            {
                // Unlinked objects get the new-link wording.
                addLinkMenuAction(menu, menu.Model, true);
            }

            return menu;
        }

        // --- DISCARD SENT ---

        public static ObjectsMenuBuildingContext WithDiscartSent(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodesArray = menu.Model.SelectedNodes;
            // True only when every selected node is an object node still in the Local state. An
            // empty selection also passes, because All is true for no elements.
            bool isSelectedObjectSent = selectedNodesArray.All(x => x is IObjectNodeViewModel objNode && objNode.SynchronizationState == SynchronizationState.Local);
            if (!isSelectedObjectSent)
                return menu;
            menu.AddItem("miDiscardSent").WithCommand(menu.Model.DiscardSentCommand).WithCommandParameter(selectedNodesArray);

            return menu;
        }

        // --- RESTORE TO ORIGINAL LOCATION ---

        public static ObjectsMenuBuildingContext WithRestoreToOriginalLocation(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodesArray = menu.Model.SelectedNodes;
            // Added unconditionally, with the selection as parameter.
            menu.AddItem("miRestoreToOriginalLocation")
                .WithCommand(menu.Model.RestoreToOriginalLocationCommand).WithCommandParameter(selectedNodesArray);

            return menu;
        }

        // --- SHARING SETTINGS ---

        public static ObjectsMenuBuildingContext WithSharingSettings(this ObjectsMenuBuildingContext menu, string customSharingSettingsHeader = null)
        {
            // The default header is replaced only when a non-empty custom header is given.
            var item = menu.AddItem("miShowSharingSettings").WithCommand(menu.Model.ShowSharingSettingsCommand)
                           .WithCommandParameter(menu.Model.SelectedNodes);
            if (!string.IsNullOrEmpty(customSharingSettingsHeader))
                item.WithHeader(customSharingSettingsHeader);
            // The secret icon needs exactly one selected node of the concrete ObjectNodeViewModel
            // type that is marked secret.
            var selectedNode = menu.Model.SelectedNodes.Length == 1 ? menu.Model.SelectedNodes[0] as ObjectNodeViewModel : null;
            if (selectedNode != null && selectedNode.IsSecret)
                item.WithIcon(Icons.Instance.SecretIcon);

            return menu;
        }

        // --- NOTIFICATION OPTIONS ---

        public static ObjectsMenuBuildingContext WithNotificationOptions(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.ClientFeatures == ClientFeatures.None)
                return menu;

            var selectedNodesArray = menu.Model.SelectedNodes;
            // Every selected node must be the concrete ObjectNodeViewModel type; a single other
            // node hides the section.
            if (!selectedNodesArray.All(n => n is ObjectNodeViewModel))
                return menu;

            var repository = menu.Repository;
            int currentUserId = repository.CurrentPerson().Id;
            // Example: two nodes are selected. One has the user in its own subscribers; the other
            // does not, but the repository lists the user for its source. Not all are subscribed,
            // the second check matches, so the state is Child and unsubscribe is shown disabled.
            var subscriptionState = GetSubscriptionState(selectedNodesArray.OfType<IObjectNodeViewModel>().ToList(), repository, currentUserId);
            switch (subscriptionState)
            {
                case SubscriptionState.None:
                    menu.AddItem("miSubscribeToChanges").WithCommand(menu.Model.SubscribeToChangesCommand);
                    break;

                case SubscriptionState.Subscribed:
                    menu.AddItem("miUnsubscribeToChanges").WithCommand(menu.Model.UnsubscribeToChangesCommand);
                    break;

                case SubscriptionState.Child:
                    menu.AddItem("miUnsubscribeToChanges").WithCommand(menu.Model.UnsubscribeToChangesCommand).WithIsEnabled(false);
                    break;

                default:
                    // GetSubscriptionState returns only the three handled values, so this branch
                    // is reached only by another enum value.
                    throw new NotSupportedException();
            }

            return menu;
        }

        // --- PROJECT EXPORT ---

        public static ObjectsMenuBuildingContext WithProjectExport(this ObjectsMenuBuildingContext menu)
        {
            // CanExport decides; when it passes, a separator precedes the Export item.
            if (!CanExport(menu.Model))
                return menu;
            menu.AddSeparator();
            menu.AddItem("miExport").WithCommand(menu.Model.SaveProjectCommand);

            return menu;
        }

        /// <summary>
        /// Export needs the Export feature level or higher and no smart folder in the selection. It
        /// also needs either a project context or a single project folder.
        /// </summary>
        public static bool CanExport(IContextMenuModel model)
        {
            if (model.ClientFeatures < ClientFeatures.Export)
                return false;

            //Проект, отнесённы к виртуальной папке не могут быть экспортированы, так как их файлы не доступны
            if (model.IsSmartFolder(model.SelectedNodes))
                return false;

            //Кнопка Export на контекстном меню, экспорт проекта доступен в разделе “Объекты в проекте”, а также на объектах папки с проектами
            return model.IsInProjectContext(model.SelectedNodes) || IsProjectFolder(model.SelectedNodes, model.Repository);
        }

        /// <summary>
        /// A folder counts as a project folder when one object node is selected, its type has no
        /// files, and at least one child's type is a project.
        /// </summary>
        static bool IsProjectFolder(INodeViewModel[] selectedNodes, ProjectionsRepository.IProjectionsRepository repository)
        {
            // More than one selected node disqualifies the selection.
            if (selectedNodes.Count() > 1)
                return false;
            var objectNodeViewModel = selectedNodes[0] as IObjectNodeViewModel;
            if (objectNodeViewModel == null)
                return false;
            // Types that carry files are not treated as folders here.
            if (objectNodeViewModel.Type.HasFiles)
                return false;
            // Each child's type is looked up in the repository; the first project type ends the
            // scan with true.
            foreach(var child in objectNodeViewModel.StorageItem.Children)
            {
                var childType = repository.GetType(child.TypeId);
                if (childType.IsProject)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns Subscribed when every node's own subscriber list contains the user. Otherwise it
        /// returns Child when the repository lists the user for any node's source, and None if
        /// neither test matches. An empty collection yields Subscribed, because All is true for no
        /// elements.
        /// </summary>
        public static SubscriptionState GetSubscriptionState(IReadOnlyCollection<IObjectNodeViewModel> selectedNodes, ProjectionsRepository.IProjectionsRepository repository, int userId)
        {
            if (selectedNodes.All(n => n.StorageItem.Subscribers.Contains(userId)))
            {
                return SubscriptionState.Subscribed;
            }

            // Reached only when at least one node lacks the user in its own subscriber list.
            if (selectedNodes.Any(n => repository.GetSubscribers(n.StorageItem.Source).Contains(userId)))
            {
                return SubscriptionState.Child;
            }

            return SubscriptionState.None;
        }

        // --- PROJECT IMPORT ---

        public static ObjectsMenuBuildingContext WithProjectImport(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanImportProject())
            {
                menu.AddItem("miImport").WithHeader(Resources.ImportProject).WithCommand(menu.Model.ImportProjectCommand);
            }
            return menu;
        }

        // --- BATCH FORMAT PRINTING ---

        public static ObjectsMenuBuildingContext WithBatchPrinting(this ObjectsMenuBuildingContext menu)
        {
            // Requires the Enterprise or Bim edition, plus the model's batch printing check.
            if (!(menu.Model.IsEnterprise() || menu.Model.IsBim()) ||
                !menu.Model.CanBatchPrinting())
                return menu;

            // The separator is added once these checks pass, whether or not the item below is
            // added.
            menu.AddSeparator();

            // The item is gated by the same check that gates Delete.
            if (menu.Model.CanShowDeleteMenu())
            {
                menu.AddItem("miBatchPrintingSelectedElemets")
                    .WithHeader(Resources.BatchPrintSelectedElements)
                    .WithCommand(menu.Model.BatchPrintingSelectedElementsCommand)
                    .WithCommandParameter(menu.Model.SelectedNodes);
            }

            return menu;
        }

        // --- COPY ID ---             

        public static ObjectsMenuBuildingContext WithCopyId(this ObjectsMenuBuildingContext menu)
        {
            var selectedNodesArray = menu.Model.SelectedNodes;

            // The selection captured above becomes the parameter.
            if (menu.Model.CanShowCopyObjectIdMenu())
            {
                menu.AddItem("miCopyId").WithCommand(menu.Model.CopyIdCommand).WithCommandParameter(selectedNodesArray);
            }
            return menu;
        }

        // --- CUT ---        

        public static ObjectsMenuBuildingContext WithCut(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanShowCutMenu())
            {
                // Cut and Copy pass no explicit parameter, unlike Paste.
                menu.AddItem("miCut").WithCommand(menu.Model.CutCommand);
            }
            return menu;
        }

        // --- COPY ---             

        public static ObjectsMenuBuildingContext WithCopy(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanShowCopyMenu())
            {
                menu.AddItem("miCopy").WithCommand(menu.Model.CopyCommand);
            }
            return menu;
        }

        // --- COPY FILE PATH ---             

        public static ObjectsMenuBuildingContext WithCopyFilePath(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanShowCopyFilePathMenu())
            {
                menu.AddItem("miCopyFilePath").WithCommand(menu.Model.CopyFilePathCommand);
            }
            return menu;
        }

        // --- PASTE ---             

        public static ObjectsMenuBuildingContext WithPaste(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanShowPasteMenu())
            {
                // Paste receives the current selection as its parameter.
                menu.AddItem("miPaste").WithCommand(menu.Model.PasteCommand).WithCommandParameter(menu.Model.SelectedNodes);
            }
            return menu;
        }

        // --- PASTE AS SHORTCUT ---             

        public static ObjectsMenuBuildingContext WithPasteAsShortcut(this ObjectsMenuBuildingContext menu)
        {
            if (menu.Model.CanShowPasteAsShortcutMenu())
            {
                menu.AddItem("miPasteAsShortcut").WithCommand(menu.Model.PasteAsShortcutCommand).WithCommandParameter(menu.Model.SelectedNodes);
            }
            return menu;
        }

        // --- DELETE --- 

        public static ObjectsMenuBuildingContext WithDelete(this ObjectsMenuBuildingContext menu, string customHeader = null)
        {
            // Delete appears only when the model allows it; the header override works as in
            // WithSharingSettings.
            if (!menu.Model.CanShowDeleteMenu())
                return menu;
            var item = menu.AddItem("miDelete").WithCommand(menu.Model.DeleteCommand).WithCommandParameter(menu.Model.SelectedNodes);
            if (!string.IsNullOrEmpty(customHeader))
                item.WithHeader(customHeader);

            return menu;
        }

        // --- NAVIGATE ---

        public static ObjectsMenuBuildingContext WithNavigate(this ObjectsMenuBuildingContext menu)
        {
            // The separator is added only together with the Navigate item.
            if (menu.Model.CanNavigate())
            {
                menu.AddItem("miNavigate").WithCommand(menu.Model.NavigateCommand).WithCommandParameter(menu.Model.SelectedNodes);
                menu.Separator();
            }
            return menu;
        }

        // --- PROPERTIES ---

        public static ObjectsMenuBuildingContext WithProperties(this ObjectsMenuBuildingContext menu)
        {
            // Properties need exactly one selected node.
            if (menu.Model.SelectedNodes.Length != 1)
            {
                return menu;
            }
            menu.AddItem("miShowProperties").WithCommand(menu.Model.ShowPropertiesCommand).WithCommandParameter(menu.Model.SelectedNodes);

            return menu;
        }

        // --- FREEZING ---

        public static ObjectsMenuBuildingContext WithFreezing(this ObjectsMenuBuildingContext menu)
        {
            // --- FREEZE ---             
            if (menu.Model.CanShowFreeze())
            {
                menu.AddItem("miFreeze").WithCommand(menu.Model.FreezeCommand).WithCommandParameter(menu.Model.SelectedNodes);
            }
            // --- UNFREEZE ---             
            else if (menu.Model.CanShowUnfreeze())
            {
                // Checked only when Freeze cannot be shown, so at most one of the two items
                // appears.
                menu.AddItem("miUnfreeze").WithCommand(menu.Model.UnfreezeCommand).WithCommandParameter(menu.Model.SelectedNodes);
            }
            return menu;
        }

        // --- REGISTER ---

        public static ObjectsMenuBuildingContext WithRegister(this ObjectsMenuBuildingContext menu)
        {
            // Visibility follows the command's CanExecute with a null parameter at build time; the
            // item passes no parameter either.
            if (menu.Model.RegisterCommand.CanExecute(null))
            {
                menu.AddItem("miRegister").WithCommand(menu.Model.RegisterCommand);
            }
            return menu;
        }

        // --- абстрактное меню ---

        public static ObjectsMenuBuildingContext WithCustomMenu(this ObjectsMenuBuildingContext menu, bool canShow, string name, string header,
                                                                ICommand command, object commandParameter = null)
        {
            // Generic item, added only when canShow is true, with a caller-supplied name, header,
            // command and optional parameter.
            if (canShow)
            {
                menu.AddItem(name).WithHeader(header)
                    .WithCommand(command)
                    .WithCommandParameter(commandParameter);
            }
            return menu;
        }

        // -- служебные методы ---

        public static ImageSource GetSortIcon(ListSortDirection direction)
        {
            // Up arrow for ascending and down arrow for descending; used to mark the currently
            // sorted property.
            return direction == ListSortDirection.Ascending ? Icons.Instance.UpArrowIcon : Icons.Instance.DownArrowIcon;
        }

        public static ListSortDirection InvertSortDirection(ListSortDirection direction)
        {
            // Toggles the direction, so choosing the current sort property reverses its order.
            return direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        public static string AsItemName(string name)
        {
            // Strips dots, spaces and hyphens for item names; for example, "Modified Date-1.2"
            // becomes "ModifiedDate12".
            return name.Replace(".", string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
        }
    }
}
