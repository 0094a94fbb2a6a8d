/*
 * Builds a state verifier for a task, optionally from another starting state and with a permission
 * filter.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    public interface IStateManagerFactory
    {
        IStateVerifier Create(WorkFlowTask workFlowTask, State? initiaState = null, Func<Transition, bool> checkPermission = null);
    }
}
