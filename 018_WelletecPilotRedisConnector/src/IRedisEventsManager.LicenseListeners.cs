using System;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Farm-wide licence events for listeners of the connector's own licence listener type.
    /// </summary>
    public partial interface IRedisEventsManager: IRedisManagerBase, ISessionReleaseCommandListener
    {
        IDisposable Subscribe(IRedisLicenseChangedListener listener);
    }
}
