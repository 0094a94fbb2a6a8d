/*
 * Lists commands as CommandDescription items and invokes one by Guid, passing and returning raw
 * byte arrays as ICommandHandler.Handle does.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Commands
{
    public interface ICommandInvoker
    {
        IEnumerable<CommandDescription> GetAvailableCommands();
        byte[] Invoke(Guid cmdId, byte[] args);
    }
}
