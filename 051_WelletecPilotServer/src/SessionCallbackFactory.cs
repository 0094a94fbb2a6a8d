/*
 * Create builds a new Marshaller given this object as its call service. Callbacks are produced
 * through it and routed to CallAsync. There the request's bytes go synchronously to the single
 * session callback, and the call completes at once with an empty reply. The three flags are
 * ignored.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Transport;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    public class SessionCallbackFactory : ISessionCallbackFactory, ICallService
    {
        private readonly ISessionCallback _callback;

        public SessionCallbackFactory(ISessionCallback callback)
        {
            _callback = callback;
        }

        public TCallback Create<TCallback>() where TCallback : class
        {
            var marshaller = new Marshaller(this);
            return marshaller.Get<TCallback>();
        }

        public Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
        {
            _callback.Callback(data.GetBytes());
            return Task.FromResult(Array.Empty<byte>());
        }
    }
}
