/*
 * No-op profiler for PrioritizedQueue: PrepareInfo gives null info, and the start and completion
 * callbacks do nothing.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    public class DummyPrioritizedQueueProfiler : IPrioritizedQueueProfiler
    {
        public object PrepareInfo(int priority)
        {
            return null;
        }

        public void OnStarted(object obj)
        {
        }

        public void OnCompleted(object obj)
        {
        }
    }
}
