using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Server side of a call: decodes the message, runs authorizeCall on the resolved method and
    /// invokes it, returning its result.
    /// </summary>
    public interface IUnmarshaller
    {
        Task<object> CallAsync(ICallData data, Func<CachedMethodInfo, Task> authorizeCall);
    }
}
