using System;
using System.Collections.Immutable;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Licence change subscriptions for the connector's own listener type; OnLicenseChanged calls
    /// them along with the other licence listeners.
    /// </summary>
    public partial class RedisEventsManager : RedisManagerBase, IRedisEventsManager
    {
        private ImmutableList<IRedisLicenseChangedListener> _redisLicenseChangedListeners = ImmutableList<IRedisLicenseChangedListener>.Empty;

        public IDisposable Subscribe(IRedisLicenseChangedListener listener)
        {
            var subscription = new DisposableSubscription(() => RemoveListener(listener));
            ImmutableInterlocked.Update(ref _redisLicenseChangedListeners, l => l.Add(listener));
            return subscription;
        }

        public void RemoveListener(IRedisLicenseChangedListener listener)
        {
            ImmutableInterlocked.Update(ref _redisLicenseChangedListeners, l => l.Remove(listener));
        }
    }
}
