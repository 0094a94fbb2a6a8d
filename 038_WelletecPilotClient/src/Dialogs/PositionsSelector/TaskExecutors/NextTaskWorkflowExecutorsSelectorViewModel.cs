/*
 * Executor selector for a workflow stage, where each chosen position or department becomes a row
 * carrying a task type from that stage. The stage's task types are fetched once in the constructor
 * for choosing defaults. Each row gets its own list, fetched for its stage and narrowed to types
 * that allow departments when the unit is not a position. A new row takes the task type of the
 * last row; if there is none, the last selected task type; failing that, the first stage type that
 * allows departments.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class NextTaskWorkflowExecutorsSelectorViewModel : NextTaskExecutorsSelectorViewModel
    {
        private readonly INType _stageType;
        private readonly INType _lastSelectedTaskType;
        public NextTaskWorkflowExecutorsSelectorViewModel(INType stageType,
            IContextWrapper context,
            IEnumerable<WorkflowExecutorItemInfo> existingExecutorItems,
            OrgUnitAttributeConfiguration attributeConfiguration,
            INType lastSelectedTaskType) : base(context, existingExecutorItems, attributeConfiguration)
        {
            _stageType = stageType;
            _lastSelectedTaskType = lastSelectedTaskType;
            WorkflowTaskTypes = GetWorkflowStageTaskTypes(_stageType).ToList();	
        }

        protected List<INType> WorkflowTaskTypes { get; }
        
        protected override OrgUnitItemInfo CreateNewItemInfo(int positionId)
        {
            // Precedence for the new row's type: the last existing row's choice, then the last
            // selected type when there are no rows, then the first type allowing departments,
            // which is null when no type does.
            var lastPositionVm = _executors.LastOrDefault();
            //получаем указанный на типе задачи исполнитель (подразделение или должность)
            var typeFirst = WorkflowTaskTypes.FirstOrDefault(t => AllowDepartment(t));
            //если указан тип последней задачи, то используем и его
            if (lastPositionVm == null && _lastSelectedTaskType != null)
            {
                typeFirst = _lastSelectedTaskType;
            }
            

            if (lastPositionVm != null) 
                typeFirst = ((NextTaskWorkflowExecutorViewModel) lastPositionVm).SelectedTaskType;

            return new WorkflowExecutorItemInfo(positionId, null, false, typeFirst, _stageType);
        }

        protected override OrgUnitItemViewModel CreateOrgUnitItemViewMode(OrgUnitItemInfo orgUnitItemInfo)
        {
            var workflowStageOrgUnitItemInfo = (WorkflowExecutorItemInfo)orgUnitItemInfo;

            var ou = _repository.GetOrganisationUnit(orgUnitItemInfo.PositionId);
            //все типы для данного этапа
            //(если это не задача на подразделение, то он должен быть на должность)
            var availableSubTypes = GetWorkflowStageTaskTypes(workflowStageOrgUnitItemInfo.StageType);
            // Only positions keep every stage type; other unit kinds keep only types whose
            // executor setting allows departments.
            if (ou.Kind != OrgUnitKind.Position)
            {
                availableSubTypes = availableSubTypes.Where(t => AllowDepartment(t));
            }


            // This selector itself is passed as the row's selected positions manager.
            return new NextTaskWorkflowExecutorViewModel(workflowStageOrgUnitItemInfo.PositionId, _repository, this,
                availableSubTypes, workflowStageOrgUnitItemInfo.TaskType);
        }

        private IEnumerable<INType> GetWorkflowStageTaskTypes(INType stageType)
        {
            return _context.TaskTypesService.GetStageTaskTypes(stageType);
        }

        private bool AllowDepartment(INType taskType)
        {
            // A type without an attribute named executor allows departments by default; otherwise
            // its configuration string decides.
            var atr = taskType.Attributes
                .FirstOrDefault(a => a.Name == "executor");
            if (atr == null)
                return true;
            var configuration = OrgUnitAttributeConfiguration.Parse(atr.Configuration);
            return configuration.AllowDepartments;
        }
    }
}
