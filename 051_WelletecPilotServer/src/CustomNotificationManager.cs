/*
 * Keeps a thread-shared set of name and token pairs that callers add, remove and query. A
 * subscription exists only for the exact pair, so one token under two names counts as two separate
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class CustomNotificationManager : ICustomNotificationManager
    {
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

        private readonly ConcurrentHashSet<(string name, string token)> _subscriptions = new ConcurrentHashSet<(string name, string token)>();
    }
}
