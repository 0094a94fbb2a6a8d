using System;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Api
{
    /// <summary>
    /// Wraps the call service a client connection uses (e.g. to record the calls). Disposed with
    /// the connection's owner.
    /// </summary>
    public interface ICallServiceDecorator : IDisposable
    {
        ICallService Decorate(ICallService callService);
    }
}
