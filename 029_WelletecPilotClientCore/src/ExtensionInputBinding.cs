/*
 * An InputBinding whose CommandParameter is the given command id, so the bound command receives
 * that id when the gesture fires.
 */
using System.Windows.Input;

namespace Welletec.Pilot.ClientCore
{
    public class ExtensionInputBinding : InputBinding
    {
        public ExtensionInputBinding(ICommand command, InputGesture gesture, string commandId) : base(command, gesture)
        {
            CommandParameter = commandId;
        }
    }
}
