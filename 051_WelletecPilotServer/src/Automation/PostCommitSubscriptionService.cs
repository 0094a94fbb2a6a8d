/*
 * Keeps a set of post-commit listeners that are added and read under one lock, so subscribing and
 * reading can happen on different threads.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Automation
{
    public class PostCommitSubscriptionService : IPostCommitSubscriptionService
    {
        private readonly HashSet<IPostCommitListener> _listeners = new();

        public IReadOnlyList<IPostCommitListener> PostCommitListeners
        {
            // Copying to an array inside the lock lets callers iterate without holding it, and
            // later subscriptions do not change a copy already returned.
            get { lock (_listeners) return _listeners.ToArray(); }
        }

        public void SubscribePostCommit(IPostCommitListener listener)
        {
            // Subscribing the same listener twice leaves one entry, because the set ignores
            // duplicates.
            lock (_listeners) _listeners.Add(listener);
        }
    }
}
