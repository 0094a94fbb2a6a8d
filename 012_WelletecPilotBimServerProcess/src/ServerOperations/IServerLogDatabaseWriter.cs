/*
 * Disposable writer that stores changes to a logged server operation.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    public interface IServerLogDatabaseWriter : IDisposable
    {
        void UpdateServerOperation(ServerOperation serverOperation);
    }
}
