/*
 * Profiling hooks: PrepareInfo builds an object for a priority, which OnStarted and OnCompleted
 * then receive.
 */
namespace Welletec.Pilot.Client
{
    public interface IPrioritizedQueueProfiler
    {
        object PrepareInfo(int priority);

        void OnStarted(object obj);

        void OnCompleted(object obj);
    }
}
