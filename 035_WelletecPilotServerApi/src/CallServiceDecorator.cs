/*
 * Provides one shared no-op ICallServiceDecorator: Decorate hands back the same call service it
 * receives and Dispose releases nothing, so callers can pass it wherever a decorator is required.
 */
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Api
{
    public static class CallServiceDecorator
    {
        /// <summary>
        /// Leaves the call service as it is.
        /// </summary>
        public static ICallServiceDecorator Undecorated { get; } = new UndecoratedCallService();

        private class UndecoratedCallService : ICallServiceDecorator
        {
            public ICallService Decorate(ICallService callService)
            {
                return callService;
            }

            public void Dispose()
            {
            }
        }
    }
}
