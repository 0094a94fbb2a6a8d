/*
 * Create yields a new MUserStateMachine through an out parameter along with a builder; Edit
 * returns a builder for an existing one.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    internal interface IStateMachineModifier
    {
        IStateMachineBuilder Create(out MUserStateMachine newStateMachine);

        IStateMachineBuilder Edit(MUserStateMachine stateMachine);

        void Delete(MUserStateMachine stateMachine);
    }
}
