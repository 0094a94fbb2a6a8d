/*
 * Abstracts a prioritized action queue with waiting and non-waiting submission.
 */
using System;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal interface IPrioritizedQueue
    {
        void Invoke(Action action, int priority);
        void BeginInvoke(Action action, int priority);
    }
}
