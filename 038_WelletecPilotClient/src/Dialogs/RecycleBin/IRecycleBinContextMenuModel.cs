/*
 * Internal recycle bin context menu model that adds a restore command to the shared context menu
 * and task template models.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.TasksNext.Templates;
using System.Windows.Input;
using ITaskTemplateViewModel = Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal interface IRecycleBinContextMenuModel:IContextMenuModel, ITaskTemplateViewModel
    {
        ICommand RestoreCommand{ get; }
    }
}
