/*
 * Wraps a plugin's IAutoimportHandler in a MarshalByRefObject, so the host in another application
 * domain calls it through a proxy. Handle forwards its arguments and its result unchanged. The
 * internal property exposes the wrapped handler.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainAutoimportHandler : MarshalByRefObject, IAutoimportHandler
    {
        private readonly IAutoimportHandler _autoimportHandler;

        public CrossDomainAutoimportHandler(IAutoimportHandler autoimportHandler)
        {
            _autoimportHandler = autoimportHandler;
        }

        internal IAutoimportHandler AutoimportHandler
        {
            get { return _autoimportHandler; }
        }

        #region Implementation of IAutoimportHandler

        public bool Handle(string filePath, string sourceFilePath, AutoimportSource autoimportSource)
        {
            return _autoimportHandler.Handle(filePath, sourceFilePath, autoimportSource);
        }

        #endregion

        /// <summary>
        /// Returning null gives the object an unlimited remoting lease, so the proxy never expires
        /// by timeout. The attribute demands the Infrastructure permission.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
