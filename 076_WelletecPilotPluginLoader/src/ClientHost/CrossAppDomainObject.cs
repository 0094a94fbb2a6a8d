using System;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Base of the host objects handed to plug-ins: held by reference with no lease limit, and
    /// released through Dispose, which runs the derived cleanup once.
    /// </summary>
    public abstract class CrossAppDomainObject : MarshalByRefObject, IDisposable
    {
        private bool _isDisposed;

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            DisposeCore();
        }

        protected virtual void DisposeCore()
        {
        }
    }
}
