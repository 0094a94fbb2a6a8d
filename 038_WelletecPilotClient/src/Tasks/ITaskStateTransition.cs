/*
 * Contract that returns the states a task may move to next, given the task and the current person.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Tasks
{
    public interface ITaskStateTransition
    {
        IEnumerable<State> GetValidNextStates(ITask task, INPerson currentPerson);
    }
}
