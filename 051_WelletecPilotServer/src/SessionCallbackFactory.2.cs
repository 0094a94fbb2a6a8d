/*
 * Create hands this instance, as the call service, to a Marshaller and returns the TCallback it
 * produces.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using System;
using System.Text;
using Welletec.Pilot.Server.Transport;
using System.Threading.Tasks;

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
            return new Marshaller(this).Get<TCallback>();
        }

        public Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
        {
            // Each call is pushed one way to the session callback as raw bytes; the result is an
            // already completed empty array, and the three flags are ignored.
            _callback.Callback(data.GetBytes());
            return Task.FromResult(Array.Empty<byte>());
        }
    }
}
