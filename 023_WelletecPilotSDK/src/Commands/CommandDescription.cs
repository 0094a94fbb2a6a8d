/*
 * Immutable pair of a command id and its text, passed across application domains by reference.
 */
using System;

namespace Welletec.Pilot.SDK.Commands
{
    public class CommandDescription : MarshalByRefObject
    {
        public CommandDescription(Guid commandId, string description)
        {
            CommandId = commandId;
            Description = description;
        }

        public Guid CommandId { get; }

        public string Description { get; }
    }
}
