/*
 * Disposable source of the server update API, bound to a given callback.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IServerUpdateApiProvider : IDisposable
    {
        IServerUpdateApi GetServerUpdateApi(IServerUpdateCallback callback);
    }
}
