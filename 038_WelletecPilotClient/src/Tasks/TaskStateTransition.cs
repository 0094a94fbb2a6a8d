/*
 * Works out which states the current person may move a task to. The task's source object is
 * converted to a workflow task, and a state manager built from it and the task's current state
 * says which states are reachable. Each reachable state is then kept only if the person has the
 * right role for it. Executors are the people currently holding the task's executor position, and
 * controllers are those holding its initiator position.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.Core.WorkFlow.Converters;
using Welletec.Pilot.Core.WorkFlow.StateMachine;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Внутренний класс для реализации интерфейса
    /// переходов в задачах
    /// </summary>
    internal class TaskStateTransition : ITaskStateTransition
    {
        private readonly IStateManagerFactory _stateManagerFactory;
        private readonly IProjectionsRepository _repository;

        public TaskStateTransition(IStateManagerFactory stateManagerFactory, IProjectionsRepository repository)
        {
            _stateManagerFactory = stateManagerFactory;
            _repository = repository;
        }

        /// <summary>
        /// The result follows the declaration order of State and is empty when no state passes both
        /// checks.
        /// </summary>
        public IEnumerable<State> GetValidNextStates(ITask task, INPerson currentPerson)
        {
            var states = new List<State>();

            var workFlowTask = new DObjectToWorkFlowTaskConverter().Convert(task.Source);
            var stateManager = _stateManagerFactory.Create(workFlowTask, task.State);

            // Walks every value of State, so a new enum value is checked too; CheckPermission runs
            // only when CanMoveNext has already returned true.
            foreach (State state in System.Enum.GetValues(typeof(State)))
            {
                if (stateManager.CanMoveNext(state) && CheckPermission(state, task, currentPerson))
                {
                    states.Add(state);
                }
            }

            return states;
        }

        private bool CheckPermission(State state, ITask task, INPerson currentPerson)
        {
            // Built on each permission check from repository delegates, so it sees the current
            // people and org units.
            var orgUnitProvider = new Core.OrgUnitProvider(_repository.GetPeople, _repository.GetOrganisationUnits);

            var executors = orgUnitProvider.GetCurrentPersonsInPosition(task.ExecutorPosition);
            var controllers = orgUnitProvider.GetCurrentPersonsInPosition(task.InitiatorPosition);

            switch (state)
            {
                case State.InProgress:
                    // A control task or a task without a validation phase needs an executor; a
                    // task with a validation phase needs a controller instead.
                    return task.Kind == TaskKind.Control
                        ? executors.Exists(x => x.Id == currentPerson.Id)
                        : !(task).HasValidationPhase()
                            ? executors.Exists(x => x.Id == currentPerson.Id)
                            : controllers.Exists(x => x.Id == currentPerson.Id);

                case State.Completed:
                case State.OnValidation:
                    return executors.Exists(x => x.Id == currentPerson.Id);

                // Revoking or reassigning a task is left to the initiator side.
                case State.Revoked:
                case State.Assigned:
                    return controllers.Exists(x => x.Id == currentPerson.Id);

                // Any state not listed above is never offered.
                default:
                    return false;
            }
        }
    }
}
