/*
 * Internal lifecycle wrapper around a remote storage with Start, Stop, ForceOffline, and breaking
 * and restoring the connection. It exposes the storage and license objects and accepts set-only
 * listeners.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    interface IRemoteStorageWrapper
    {
        void Start();
        void Stop();
        void ForceOffline();
        void BreakConnection();
        void RestoreConnection();
        IRemoteStorage RemoteStorage { get; }
        IRemoteStorageListener RemoteStorageListener { set; }
        IExceptionListener ExceptionListener { set; }
        IConnectionListenerInvoker ConnectionListener { set; }
        IRemoteLicense RemoteLicense { get; }
    }
}
