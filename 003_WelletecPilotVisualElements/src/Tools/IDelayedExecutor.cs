/*
 * Contract for scheduling one deferred action and stopping it.
 */
using System;

namespace Welletec.Pilot.VisualElements.Tools
{
    public interface IDelayedExecutor
    {
        void Schedule(Action action);
        void Stop();
    }
}
