/*
 * Tracks which (name, token) pairs are subscribed in a concurrent set, so subscribing a pair twice
 * or unsubscribing an absent pair changes nothing, and lookups need no extra locking.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class CustomNotificationManager : ICustomNotificationManager
    {
        private readonly ConcurrentHashSet<(string, string)> _subscriptions = new ConcurrentHashSet<(string, string)>();

        public void Subscribe(string name, string token)
        {
            _subscriptions.TryAdd((name, token));
        }

        public void Unsubscribe(string name, string token)
        {
            _subscriptions.TryRemove((name, token));
        }

        public bool IsSubscribed(string name, string token)
        {
            return _subscriptions.Contains((name, token));
        }
    }
}
