/*
 * Builds the right-click menu for the 3D render view from the state of an attached view model.
 * Build looks up the director attached to an element, clears the menu and hands a fresh builder to
 * that director's Construct. Construct reads the view model from the CommandSource attached
 * property. The menu content is picked by the first state that matches, in this order: a selected
 * clip plane, then selected measure coordinates, then no selected object, then an object
 * selection. Only the object-selection case reaches the plugin items at the end.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.BimViewer.Controls.Tools.PluginContextMenu;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.Adapters;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Theme;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.Adapters
{
    public class RenderViewContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// Attached property holding the view model that Construct reads its commands and selection
        /// state from. It defaults to null, so an element needs it set before its menu is built.
        /// </summary>
        public static readonly DependencyProperty CommandSourceProperty =
            DependencyProperty.RegisterAttached("CommandSource",
                typeof(RenderViewerViewModel),
                typeof(RenderViewContextMenuDirector),
                new PropertyMetadata());
        
        public override string MenuName => "AUIDRenderViewContextMenu";

        public static RenderViewerViewModel GetCommandSource(DependencyObject obj)
        {
            return (RenderViewerViewModel)obj.GetValue(CommandSourceProperty);
        }

        public static void SetCommandSource(DependencyObject obj, RenderViewerViewModel value)
        {
            obj.SetValue(CommandSourceProperty, value);
        }

        /// <summary>
        /// Rebuilds the menu in place each time it is called. When the element has no director
        /// attached, the menu is left as it is, including any items it already holds.
        /// </summary>
        public static void Build(FrameworkElement element, ContextMenu menu)
        {
            var director = (IContextMenuDirector)element.GetValue(ContextMenuBuilder.DirectorProperty);
            if (director == null)
            {
                return;
            }

            // Clearing first means items added on an earlier opening are not kept alongside the
            // new ones.
            menu.Items.Clear();
            var builder = new ContextMenuBuilder(menu.Items);
            director.Construct(builder, element);
        }
        
        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // The view model comes from the target element, not from its data context, so the same
            // director can serve any element that carries the attached property.
            var source = GetCommandSource(target);

            Construct(contextMenu, source);
        }

        /// <summary>
        /// The branches are checked in order and the first match wins, so a selected clip plane
        /// shows only the invert item even when objects are also selected. The first three branches
        /// return early and skip the plugin items.
        /// </summary>
        protected internal void Construct(IContextMenuBuilder contextMenu, RenderViewerViewModel model)
        {
            if (model.GetSelectedClipPlane().Count > 0)
            {
                contextMenu.AddItem(ViewerContextMenuItemIds.InvertSelectedClipPlaneCommand)
                    .WithCommand(model.InvertSelectedClipPlaneCommand);
                return;
            }
            else if (model.IsMeasureCoordinatesSelected())
            {
                contextMenu.AddItem(ViewerContextMenuItemIds.CopyMeasureCoordinatesCommand)
                    .WithCommand(model.CopyMeasureCoordinatesCommand);
                return;
            }
            else if (model.MainCommandSource.IsNoObjectSelected())
            {
                contextMenu.AddItem(ViewerContextMenuItemIds.ZoomToFitCommand)
                    .WithCommand(model.MainCommandSource.ZoomToFitCommand);

                contextMenu.AddSeparator();
                contextMenu.AddItem(ViewerContextMenuItemIds.ResetHiddenNodesCommand)
                    .WithCommand(model.MainCommandSource.ResetHiddenNodesCommand);
                
                ObjectsTreeNodeContextMenuDirector.WithReportsSubmenu(contextMenu, model.MainCommandSource);
                return;
            }
            else
            {
                contextMenu.AddItem(ViewerContextMenuItemIds.ZoomToFitSelectedCommand)
                    .WithCommand(model.MainCommandSource.ZoomToFitSelectedCommand);

                contextMenu.AddSeparator();
                contextMenu.AddItem(ViewerContextMenuItemIds.HideSelectedNodesCommand)
                    .WithCommand(model.MainCommandSource.HideSelectedNodesCommand);
                contextMenu.AddItem(ViewerContextMenuItemIds.HideAllButSelectedNodeCommand)
                    .WithCommand(model.MainCommandSource.HideAllButSelectedNodeCommand);
                contextMenu.AddItem(ViewerContextMenuItemIds.ResetHiddenNodesCommand)
                    .WithCommand(model.MainCommandSource.ResetHiddenNodesCommand);

                contextMenu.AddSeparator();
                contextMenu.AddItem(ViewerContextMenuItemIds.CopyLinkCommand)
                    .WithCommand(model.MainCommandSource.CopyLinkCommand);
                
                // A separator is added here only when exactly one object is selected; with several
                // selected objects nothing is added at this point.
                if (model.ObjectsTree.SelectedObjects.Count == 1) contextMenu.AddSeparator();
                
                // The issue list may be null or empty, and in either case no issue submenu is
                // added.
                var issues = model.MainCommandSource.IssuesForSelectedNode;
                if (issues != null && issues.Any())
                {
                    contextMenu.AddSeparator();
                    var subMenu = contextMenu.AddItem(ViewerContextMenuItemIds.ShowIssueItemCommandBase);
                    subMenu.WithHeader(Resources.ShowIssueCommandCaption).WithIcon(Icons.Instance.WarningIcon);
                    var subContextMenu = subMenu.CreateSubMenu();
                    // Each issue gets its own entry. All entries share one command and are told
                    // apart by the issue id passed as the parameter. For example, an issue with
                    // Counter 3 between a Wall and a Door reads "3 Wall • Door".
                    foreach (var issue in issues)
                    {
                        subContextMenu.AddItem(ViewerContextMenuItemIds.SubShowIssueItemCommand)
                            .WithHeader(issue.Counter + " " + issue.FirstNodeType + " • " + issue.SecondNodeType)
                            .WithCommand(model.MainCommandSource.ShowIssueItemCommand)
                            .WithCommandParameter(issue.Id);
                    }
                }
            }

            // Plugin-provided items are appended after the built-in ones and use the main command
            // source.
            PluginContextMenuBuilder<IModelElementId>.Build(model.MainCommandSource, contextMenu);
        }
    }
}
