/*
 * Lets extensions add and remove storage commands at runtime and find a registered command by its
 * CommandName.
 */
using System.Diagnostics.CodeAnalysis;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    public interface IExtensionCommandController
    {
        void RegisterCommand(IPilotStorageCommand command);
        void UnregisterCommand(IPilotStorageCommand command);
        IPilotStorageCommand GetCommand(string commandName);
    }
}
