/*
 * Forwards command listing and invocation to an inner ICommandInvoker so plugins reach it by
 * reference across domains.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Security.Permissions;
    using SDK.Commands;

    [Export(typeof(ICommandInvoker))]
    public class CommandInvoker : MarshalByRefObject, ICommandInvoker
    {
        private readonly ICommandInvoker _invoker;

        public CommandInvoker(ICommandInvoker invoker)
        {
            _invoker = invoker;
        }

        public IEnumerable<CommandDescription> GetAvailableCommands()
        {
            return _invoker.GetAvailableCommands();
        }

        /// <summary>
        /// Arguments and result are opaque byte arrays passed through untouched; their format is
        /// agreed between the caller and the inner invoker.
        /// </summary>
        public byte[] Invoke(Guid cmdId, byte[] args)
        {
            return _invoker.Invoke(cmdId, args);
        }

        /// <summary>
        /// A null lease means the proxy never expires while idle.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
