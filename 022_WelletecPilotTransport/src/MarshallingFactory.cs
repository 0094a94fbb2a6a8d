/*
 * Hands out one lazily created unmarshaller and one marshaller, reusing each after its first
 * request. When the factory is built with RpcInputLimits, the unmarshaller receives them. The
 * parameterless constructor leaves the limits null, and the unmarshaller is then built without
 * them.
 */
using System;

namespace Welletec.Pilot.Transport
{
    public class MarshallingFactory : IMarshallingFactory
    {
        private readonly RpcInputLimits _inputLimits;

        private IGetService _marshaller;
        private IUnmarshaller _unmarshaller;

        public MarshallingFactory()
        {
        }

        public MarshallingFactory(RpcInputLimits inputLimits)
        {
            _inputLimits = inputLimits ?? throw new ArgumentNullException(nameof(inputLimits));
        }

        /// <summary>
        /// Only the first call's factory is used, and later arguments are ignored once the instance
        /// is cached.
        /// </summary>
        public IUnmarshaller GetUnmarshaller(IImplementationFactory implementationFactory)
            => _unmarshaller ?? (_unmarshaller = _inputLimits == null
                   ? new Unmarshaller(implementationFactory)
                   : new Unmarshaller(implementationFactory, _inputLimits));

        public IGetService GetMarshaller(ICallService callService)
            => _marshaller ?? (_marshaller = new Marshaller(callService));
    }
}
