/*
 * Holds a plugin's IDataPlugin inside a MarshalByRefObject so it can be passed by reference
 * between application domains. It forwards no calls and only exposes the wrapped instance.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainDataPlugin : MarshalByRefObject, IDataPlugin
    {
        private readonly IDataPlugin _dataPlugin;

        public CrossDomainDataPlugin(IDataPlugin dataPlugin)
        {
            _dataPlugin = dataPlugin;
        }

        internal IDataPlugin DataPlugin
        {
            get { return _dataPlugin; }
        }

        /// <summary>
        /// A null lease means the proxy never expires by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
