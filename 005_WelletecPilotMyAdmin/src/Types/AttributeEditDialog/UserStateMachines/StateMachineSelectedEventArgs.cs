/*
 * Event data that carries a single MUserStateMachine, set in the constructor and read-only to code
 * outside the class.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines
{
    internal class StateMachineSelectedEventArgs : EventArgs
    {
        public StateMachineSelectedEventArgs(MUserStateMachine stateMachine)
        {
            StateMachine = stateMachine;
        }

        public MUserStateMachine StateMachine { get; private set; }
    }
}
