/*
 * Reports online state from an inner IConnectionStateProvider and republishes its change stream
 * through CrossDomainObservable, so plugins subscribe to the wrapper rather than to the inner
 * observable.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.ComponentModel.Composition;
    using System.Security.Permissions;
    using SDK;

    [Export(typeof(IConnectionStateProvider))]
    class ConnectionStateProvider : MarshalByRefObject, IConnectionStateProvider
    {
        private readonly IConnectionStateProvider _connectionStateProvider;

        public ConnectionStateProvider(IConnectionStateProvider connectionStateProvider)
        {
            // Null is rejected here, so later calls never meet a missing provider.
            _connectionStateProvider = connectionStateProvider ?? throw new ArgumentNullException(nameof(connectionStateProvider));
        }

        public bool IsOnline()
        {
            return _connectionStateProvider.IsOnline();
        }

        public IObservable<bool> Subscribe()
        {
            // Each call asks the inner provider for a fresh stream and wraps it in a new
            // CrossDomainObservable.
            return new CrossDomainObservable<bool>(_connectionStateProvider.Subscribe());
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
