/*
 * Disposable store of server operations that hands out a separate reader and writer.
 */
using System;
using Welletec.Pilot.BimServer.Process.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    internal interface IServerOperationDatabase : IDisposable
    {
        IServerLogDatabaseReader GetReader();
        IServerLogDatabaseWriter GetWriter();
    }
}
