/*
 * Lists command descriptions and invokes a command by id, passing and returning raw byte arrays.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Commands;

namespace Welletec.Pilot.ClientCore
{
    public interface IExtensionCommandsService
    {
        byte[] Invoke(Guid commandId, byte[] args);
        IEnumerable<CommandDescription> GetAvailableCommands();
    }
}
