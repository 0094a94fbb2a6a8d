/*
 * Workflow executor row that also lets the user pick one of the stage's task types for its
 * position. The constructor copies the allowed types and selects the given type, or else the first
 * allowed one, or null when the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class NextTaskWorkflowExecutorViewModel : NextTaskExecutorViewModel
    {
        private INType _selectedTaskType;
        public  NextTaskWorkflowExecutorViewModel(int positionId, IProjectionsRepository repository,
            ISelectedPositionsManager selectedPositionManager,
            IEnumerable<INType> workflowTaskTypes, INType selectedTaskType)
            : base(positionId, repository, selectedPositionManager)
        {
            WorkflowTaskTypes = new ObservableCollection<INType>(workflowTaskTypes);
            SelectedTaskType = selectedTaskType ?? WorkflowTaskTypes.FirstOrDefault();
        }

        public ObservableCollection<INType> WorkflowTaskTypes { get; }

        public INType SelectedTaskType
        {
            get { return _selectedTaskType; }
            set
            {
                _selectedTaskType = value;
                NotifyOfPropertyChange("SelectedTaskType");
                // Every assignment, including the one in the constructor and one that sets the
                // same value again, raises a change and calls Invalidate on the positions manager.
                SelectedPositionsManager.Invalidate();
            }
        }
    }
}
