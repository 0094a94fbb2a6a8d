/*
 * Executor row that adds a role name to the base deadline handling. Assigning the role, including
 * from the constructor, calls Invalidate on the positions manager so it re-evaluates the
 * selection; a null manager skips that call.
 */
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using System;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutorRole
{
    public class TaskExecutorRoleViewModel : TaskExecutorViewModel
    {
        private string _selectedRole;

        public TaskExecutorRoleViewModel(int positionId, string positionDisplayName, DateTime? deadline, bool? isRelativeDeadline, string selectedRole, ISelectedPositionsManager selectedPositionManager)
            : base(positionId, positionDisplayName, deadline, isRelativeDeadline, selectedPositionManager)
        {
            SelectedRole = selectedRole;
        }

        public string SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                // There is no change check, so assigning the same role again still invalidates.
                _selectedRole = value;
                if (SelectedPositionsManager != null)
                    SelectedPositionsManager.Invalidate();
            }
        }
    }
}
