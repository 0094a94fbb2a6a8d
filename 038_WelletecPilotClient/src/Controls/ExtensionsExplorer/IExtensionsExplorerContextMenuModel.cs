/*
 * Context menu model for the extensions explorer that also acts as a task template view model and
 * adds a replace-file command and the selected node; the alias makes ITaskTemplateViewModel
 * resolve to the Tasks.TaskTemplates version.
 */
using System.Windows.Input;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using Welletec.Pilot.VisualElements.Controls;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    internal interface IExtensionsExplorerContextMenuModel : IContextMenuModel, ITaskTemplateViewModel
    {
        ICommand ReplaceFileCommand { get; }

        INodeViewModel SelectedItem { get; }
    }
}
