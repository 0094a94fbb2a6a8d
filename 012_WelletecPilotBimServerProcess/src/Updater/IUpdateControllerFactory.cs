/*
 * Disposable factory that makes an update controller from connection credentials.
 */
using System;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IUpdateControllerFactory : IDisposable
    {
        UpdateController CreateUpdateController(ConnectionCredentials credentials);
    }
}
