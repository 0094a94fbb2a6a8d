/*
 * Runs actions with an integer priority through Invoke and BeginInvoke, reports its thread id, and
 * is disposable.
 */
using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IPrioritizedQueue : IDisposable
    {
        void Invoke(Action action, int priority);
        void BeginInvoke(Action action, int priority);
        int ThreadId { get; }
    }
}
