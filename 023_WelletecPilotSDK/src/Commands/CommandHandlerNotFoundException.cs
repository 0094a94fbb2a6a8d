/*
 * Serializable exception that carries a command's Guid and uses the base default message.
 */
using System;

namespace Welletec.Pilot.SDK.Commands
{
    [Serializable]
    public class CommandHandlerNotFoundException : Exception
    {
        public CommandHandlerNotFoundException(Guid commandId)
        {
            CommandId = commandId;
        }

        public Guid CommandId { get; }
    }
}
