/*
 * Single-method contract that applies a modification to a given MUserStateMachine.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    internal interface IDataModifier
    {
        void Apply(MUserStateMachine stateMachine);
    }
}
