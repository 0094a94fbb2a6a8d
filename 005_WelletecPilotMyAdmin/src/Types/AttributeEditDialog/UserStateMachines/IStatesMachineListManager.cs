/*
 * Contract with one method, UpdateName, taking a StateMachineNodeViewModel.
 */
namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    internal interface IStatesMachineListManager
    {
        void UpdateName(StateMachineNodeViewModel stateMachine);
    }
}
