/*
 * Hands out client proxies for interface T that send every call through one ICallService.
 */
namespace Welletec.Pilot.Transport
{
    public class Marshaller : IGetService
    {
        private readonly ICallService _service;

        public Marshaller(ICallService service)
        {
            _service = service;
        }

        public T Get<T>() where T : class
        {
            return MarshallerProxy<T>.Create(_service);
        }
    }
}
