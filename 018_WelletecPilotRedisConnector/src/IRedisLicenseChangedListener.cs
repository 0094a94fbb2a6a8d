/*
 * Asynchronous licence-change callback whose listeners are also disposable through IDisposable.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisLicenseChangedListener : IDisposable
    {
        Task OnLicenseChangedAsync();
    }
}
