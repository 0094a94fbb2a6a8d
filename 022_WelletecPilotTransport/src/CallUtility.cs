/*
 * Runs one serialized call against a given object, or builds a proxy whose calls pass their
 * serialized bytes to a delegate.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public static class CallUtility
    {
        public static void Call(object impl, byte[] callData)
        {
            var u = new Unmarshaller(new SimpleImplementationFactory(impl));
            // The authorization callback admits every method and completes at once, so the target
            // method is invoked before Call returns. The returned task is discarded.
            u.CallAsync(new ByteCallData(callData), m => Task.CompletedTask);
        }

        public static T CreateCallProxy<T>(Action<byte[]> call) where T : class
        {
            return MarshallerProxy<T>.Create(new DelegateCallService(call));
        }

        private class SimpleImplementationFactory : IImplementationFactory
        {
            private readonly object _impl;

            public SimpleImplementationFactory(object impl)
            {
                _impl = impl;
            }

            /// <summary>
            /// Each Call builds a new Unmarshaller, so a fresh Implementation and its method cache
            /// are created per call.
            /// </summary>
            public IImplementation GetImplementation(string interfaceName)
            {
                return new Implementation(_impl, interfaceName);
            }
        }

        private class DelegateCallService : ICallService
        {
            private readonly Action<byte[]> _call;

            public DelegateCallService(Action<byte[]> call)
            {
                _call = call;
            }

            /// <summary>
            /// Forwards the serialized request and answers at once with an empty byte array. All
            /// three flags are ignored.
            /// </summary>
            public Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
            {
                _call(data.GetBytes());
                return Task.FromResult(Array.Empty<byte>());
            }
        }
    }
}
