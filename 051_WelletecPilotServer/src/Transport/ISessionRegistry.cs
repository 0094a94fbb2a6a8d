/*
 * Creates sessions from a callback, marshalling factory, endpoint and id, and closes them. It also
 * accepts unsent byte arrays when a callback closes, returns byte arrays on restore, and receives
 * session counts.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    public interface ISessionRegistry
    {
        ISession NewSession(ISessionCallback callback, IMarshallingFactory marshallingFactory, IPEndPoint endPoint, Guid sessionId);
        Task CloseSessionAsync(ISession session);
        void CloseCallback(ISession session, byte[][] unsentData);
        byte[][] RestoreCallback(ISession session);
        void NotifySessionCount(int count);
    }
}
