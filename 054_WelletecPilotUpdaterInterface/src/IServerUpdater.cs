/*
 * Server-side updater contract: one call starts a server update; disposable.
 */
using System;

namespace Welletec.Pilot.Updater.Interface
{
    public interface IServerUpdater : IDisposable
    {
        void StartUpdateServer(string updatePath, string serverTag, string environment);
    }
}
