/*
 * Queue contract that runs actions with a given priority and exposes a thread id.
 */
using System;

namespace Welletec.Pilot.Client
{
    internal interface IPrioritizedQueue
    {
        int ThreadId { get; }
        void Invoke(Action action, int priority);
        void BeginInvoke(Action action, int priority);
    }
}
