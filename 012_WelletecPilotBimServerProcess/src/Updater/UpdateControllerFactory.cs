/*
 * Wires an UpdateController together from connection credentials. One UpdateFilenameProvider
 * instance serves as both the filename provider and the environment provider, for the download
 * client and for the package runner. The running version comes from ProcessUtils.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class UpdateControllerFactory : IUpdateControllerFactory, IDisposable
    {
        private readonly IServerUpdater _serverUpdater;
        private readonly HashSet<IDisposable> _disposables = new HashSet<IDisposable>();

        public UpdateControllerFactory(IServerUpdater serverUpdater)
        {
            _serverUpdater = serverUpdater;
        }

        public UpdateController CreateUpdateController(ConnectionCredentials credentials)
        {
            var udp = new UpdateFilenameProvider();
            var cssp = new DefaultChunkSizeStrategy();
            var serverUpdateApiProvider = new ServerUpdateApiProvider(credentials);
            // Each call opens a new connected provider. All of them are kept here and disposed
            // together when the factory is disposed, not when a controller is dropped.
            _disposables.Add(serverUpdateApiProvider);
            var clientUpdateImpl = new ClientUpdateImpl(serverUpdateApiProvider, udp, cssp);
            var updatePackageRunner = new UpdatePackageRunner(_serverUpdater, udp, udp);
            var fileSystem = new FileSystem();
            var currentVersion = ProcessUtils.Instance.GetVersion();
            return new UpdateController(clientUpdateImpl, currentVersion, udp, updatePackageRunner, fileSystem);
        }

        public void Dispose()
        {
            foreach (var dis in _disposables)
            {
                dis?.Dispose();
            }
        }
    }
}
