using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Sends a serialized call to the other side and returns the raw reply; an empty reply stands
    /// for no value.
    /// </summary>
    public interface ICallService
    {
        Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext);
    }
}
