/*
 * Defines the model behind an object list's context menu and toolbar. It extends the shared
 * context menu and task template models with the selected nodes and current parent node, toolbar
 * paste and paste-as-shortcut commands with their checks, and the filter manager with an apply
 * command. SourceItemKind tells a file apart from a directory.
 */
using Welletec.Pilot.Client.DocumentFilters;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Controls.ListView.Filters;
using Welletec.Pilot.VisualElements.Controls;
using System.Windows.Input;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    public interface IObjectListMenuModel : IContextMenuModel, ITaskTemplateViewModel
    {
        IExtensionsObserver ExtensionsObserver { get; }
        /// <summary>
        /// An array of the selected node view models, so it may hold several nodes or none.
        /// </summary>
        INodeViewModel[] SelectedNodesCore { get; }
        INodeViewModel CurrentParent { get; }
        bool ToolbarCanPaste();
        bool ToolbarCanPasteAsShortcut();
        ICommand ToolbarPasteAsShortcutCommand { get; }
        ICommand ToolbarPasteCommand { get; }
        IObjectFiltersManager ObjectFiltersViewModel { get; }
        ICommand ApplyFilterCommand { get; }
    }

    public enum SourceItemKind
    {
        File,
        Directory
    }
}
