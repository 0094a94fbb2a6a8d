/*
 * Disposable admin pipe server that starts with a command controller and sends messages to the
 * admin client.
 */
using System;

namespace Welletec.Pilot.Server.Pipes
{
    public interface IPipeAdminServer : IDisposable
    {
        void Start(IPipeCommandController listener);
        void SendToAdminClient(string message);
    }
}
