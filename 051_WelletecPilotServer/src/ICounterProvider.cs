/*
 * Asynchronous storage for named DCounter values: read and delete by name, update by passing the
 * whole value.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface ICounterProvider
    {
        Task<DCounter> GetCounterAsync(string name);
        Task UpdateCounterAsync(DCounter value);
        Task DeleteCounterAsync(string name);
    }
}
