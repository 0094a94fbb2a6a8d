/*
 * Adapts the client's extension commands service to the SDK's ICommandInvoker, forwarding both the
 * listing and each call with no state, checks or conversion of its own.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK.Commands;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Lets an extension run the commands other extensions offer, through the client's extension
    /// commands service.
    /// </summary>
    public class PluginCommandInvoker : ICommandInvoker
    {
        private readonly IExtensionCommandsService _extensionCommandsService;

        public PluginCommandInvoker(IExtensionCommandsService extensionCommandsService)
        {
            _extensionCommandsService = extensionCommandsService;
        }

        public IEnumerable<CommandDescription> GetAvailableCommands()
        {
            return _extensionCommandsService.GetAvailableCommands();
        }

        /// <summary>
        /// The argument bytes reach the service unchanged and its reply comes back as given; their
        /// format is agreed between the caller and the command with that id.
        /// </summary>
        public byte[] Invoke(Guid cmdId, byte[] args)
        {
            return _extensionCommandsService.Invoke(cmdId, args);
        }
    }
}
