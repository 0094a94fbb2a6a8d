/*
 * Holds an IDataPlugin inside a MarshalByRefObject, so the host can reference it from another
 * AppDomain and read the wrapped instance back through the internal DataPlugin property.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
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
        /// Returning null gives the remoting lease no expiry, so the proxy stays valid for as long
        /// as it is referenced.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
