/*
 * Object list menu model extended with commands to edit task templates and workflow templates.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using System.Windows.Input;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface ITemplateObjectListMenuModel : IObjectListMenuModel
    {
        ICommand EditTaskTemplateCommand { get; }
        ICommand EditWorkflowTemplateCommand { get; }
    }
}
