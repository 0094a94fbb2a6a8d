/*
 * Builds the right-click menu for nodes in the objects tree, choosing which items to show from the
 * current selection. The target element carries the IMainCommandSource in the attached
 * CommandSource property, which Construct reads and passes to the overload that does the work.
 * That overload asks the model for a SelectionContext flag set and checks each command's
 * CanExecute to decide which items appear. Report items come from the model's repository, filtered
 * by whether anything is selected. Plugin-contributed items are appended last, whatever the
 * selection.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Controls.Tools.PluginContextMenu;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.Adapters
{
    public class ObjectsTreeNodeContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// Attached property that hands the command source to the menu builder; it must be set on
        /// the target element, because the Construct overloads call into the model without a null
        /// check.
        /// </summary>
        public static readonly DependencyProperty CommandSourceProperty =
            DependencyProperty.RegisterAttached("CommandSource", typeof(IMainCommandSource), typeof(ObjectsTreeNodeContextMenuDirector));

        public override string MenuName
        {
            get { return "AUIDBIMObjectsTreeContextMenu"; }
        }

        public static IMainCommandSource GetCommandSource(DependencyObject obj)
        {
            return (IMainCommandSource)obj.GetValue(CommandSourceProperty);
        }

        public static void SetCommandSource(DependencyObject obj, IMainCommandSource value)
        {
            obj.SetValue(CommandSourceProperty, value);
        }

        /// <summary>
        /// Entry point from the base director: resolves the command source attached to the clicked
        /// element and delegates to the overload below.
        /// </summary>
        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var commandSource = GetCommandSource(target);
            Construct(contextMenu, commandSource);
        }

        protected internal void Construct(IContextMenuBuilder contextMenu, IMainCommandSource model)
        {
            var selectionContext = model.GetSelectionContext();
            // With nothing selected, only whole-model commands are offered, plus the reports
            // submenu.
            if (selectionContext == SelectionContext.None)
            {
                contextMenu.AddItem(TreeContextMenuItemIds.ZoomToFitCommand).WithCommand(model.ZoomToFitCommand);
                contextMenu.AddSeparator();
                contextMenu.AddItem(TreeContextMenuItemIds.ResetHiddenNodesCommand).WithCommand(model.ResetHiddenNodesCommand);
                WithReportsSubmenu(contextMenu, model);
            }
            else
            {
                // Zoom, visibility and copy-link items are built only when no selected node is
                // unloaded.
                if (!selectionContext.HasFlag(SelectionContext.UnloadedIncluded))
                {
                    var canZoomToFit = model.ZoomToFitSelectedCommand.CanExecute(null);
                    if (canZoomToFit)
                    {
                        contextMenu.AddItem(TreeContextMenuItemIds.ZoomToFitSelectedCommand).WithCommand(model.ZoomToFitSelectedCommand);
                    }

                    // The separator after the zoom item is added at most once: before Hide if Hide
                    // is shown, otherwise before Show. For example, with zoom and show available
                    // but hide not, the separator lands before Show.
                    var canHideSelected = model.HideSelectedNodesCommand.CanExecute(null);
                    if (canHideSelected)
                    {
                        if (canZoomToFit)
                            contextMenu.AddSeparator();
                        contextMenu.AddItem(TreeContextMenuItemIds.HideSelectedNodesCommand).WithCommand(model.HideSelectedNodesCommand);
                    }

                    if (model.ShowSelectedNodesCommand.CanExecute(null))
                    {
                        if (!canHideSelected && canZoomToFit)
                            contextMenu.AddSeparator();
                        contextMenu.AddItem(TreeContextMenuItemIds.ShowSelectedNodesCommand).WithCommand(model.ShowSelectedNodesCommand);
                    }
                    if (model.IsolateSelectedCommand.CanExecute(null))
                        contextMenu.AddItem(TreeContextMenuItemIds.IsolateSelectedCommand).WithCommand(model.IsolateSelectedCommand);

                    // Reset is added in this branch without checking CanExecute, unlike the items
                    // above it.
                    contextMenu.AddItem(TreeContextMenuItemIds.ResetHiddenNodesCommand).WithCommand(model.ResetHiddenNodesCommand);

                    contextMenu.AddSeparator();
                    var copyLinkCommand = model.CopyLinkCommand;
                    contextMenu.AddItem(TreeContextMenuItemIds.CopyLinkCommand).WithCommand(copyLinkCommand);
                }

                // Load, unload, rebuild and source-file items apply only when the selection holds
                // model parts alone.
                if (selectionContext.HasFlag(SelectionContext.ModelPartsOnly))
                {
                    if (selectionContext.HasFlag(SelectionContext.SingleObj))
                    {
                        contextMenu.AddSeparator();
                        contextMenu.AddItem(TreeContextMenuItemIds.OpenSourceFileLocationCommand).WithCommand(model.OpenSourceFileLocationCommand);
                    }

                    if (!selectionContext.HasFlag(SelectionContext.UnloadedIncluded))
                    {
                        WithReportsSubmenu(contextMenu, model);

                        contextMenu.AddSeparator();
                        contextMenu.AddItem(TreeContextMenuItemIds.RebuildModelPartsCommand).WithCommand(model.RebuildModelPartsCommand);
                        var unloadSelectedNodesCommand = model.UnloadSelectedCommand;

                        // UnloadSelectedCommand can be null, in which case the item and its
                        // separator are left out.
                        if (unloadSelectedNodesCommand != null)
                        {
                            contextMenu.AddSeparator();
                            contextMenu.AddItem(TreeContextMenuItemIds.UnloadSelectedNodesCommand).WithCommand(unloadSelectedNodesCommand);
                        }
                    }
                    else if (!selectionContext.HasFlag(SelectionContext.UnloadedDueToErrorIncluded) &&
                             !selectionContext.HasFlag(SelectionContext.UnloadedDueToLoadingInProgressIncluded))
                    {
                        var loadSelectedNodesCommand = model.LoadSelectedCommand;
                        if (loadSelectedNodesCommand != null) {
                            contextMenu.AddSeparator();
                            contextMenu.AddItem(TreeContextMenuItemIds.LoadSelectedNodesCommand)
                                .WithCommand(loadSelectedNodesCommand);
                        }
                    }
                }
            }

            // Plugin items are added after the built-in ones in every selection case, including
            // None.
            PluginContextMenuBuilder<IModelElementId>.Build(model, contextMenu);
        }

        /// <summary>
        /// Adds a reports submenu, or nothing at all, not even a separator, when the model cannot
        /// build reports. The header depends on whether anything is selected. Each report becomes
        /// one item running BuildReportCommand with the report's Id as parameter.
        /// </summary>
        public static void WithReportsSubmenu(IContextMenuBuilder contextMenu, IMainCommandSource model)
        {
            if (!model.CanBuildReport())
                return;

            contextMenu.AddSeparator();
            var reportsSubmenu = contextMenu.AddItem(ViewerContextMenuItemIds.BuildReportBaseCommand)
                   .WithHeader(((model.IsNoObjectSelected() ? Welletec.Pilot.BimViewer.Properties.Resources.BuildReportForModel : Welletec.Pilot.BimViewer.Properties.Resources.BuildReportForSelectedModelParts)))
                   .CreateSubMenu();

            foreach (var report in GetAvailableReports(model))
            {
                // Item ids are built by appending the report name's XAML form to the base command
                // id.
                reportsSubmenu.AddItem(ViewerContextMenuItemIds.BuildReportBaseCommand + report.Name.GetXamlName())
                       .WithHeader(report.Name)
                       .WithCommand(model.BuildReportCommand)
                       .WithCommandParameter(report.Id)
                       .WithIcon(ByteImageConverter.Convert(report.Type.SvgIcon));
            }

            // When the filter leaves no reports, a single disabled placeholder keeps the submenu
            // from being empty.
            if (reportsSubmenu.Count == 0)
            {
                reportsSubmenu.AddItem("miNoReports")
                    .WithHeader(Welletec.Pilot.BimViewer.Properties.Resources.NotItemsToDisplay)
                    .WithIsEnabled(false);
            }
        }

        /// <summary>
        /// With no selection, keeps reports whose source types include the coordination model type
        /// name; otherwise keeps those listing any model-part type name. Results are ordered by
        /// Name with NaturalComparer. IsNoObjectSelected is evaluated once per report item.
        /// </summary>
        public static System.Collections.Generic.List<IReportItem> GetAvailableReports(IMainCommandSource model)
        {
            return model.Repository.GetReportItems()
                .ToList().Where(x =>
                    model.IsNoObjectSelected()
                    ? x.SourceTypesNames.Contains("bim_coordinationModel")
                    : BimSystemTypeNames.AllModelParts().Any(x.SourceTypesNames.Contains)
                ).OrderBy(x => x.Name, new NaturalComparer())
                .ToList();
        }
    }
}
