/*
 * Forwards the queue profiler callbacks to three static hooks, so a single assignment affects
 * every instance. When a hook is unset, its callback does nothing and PrepareInfo returns null.
 * The returned object is only passed through and never inspected here.
 */
using Welletec.Pilot.Common;
using System;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public class VirtualDriveThreadProfiler : IVirtualDriveThreadProfiler, Welletec.Pilot.VirtualFileSystem.IPrioritizedQueueProfiler
    {
        static public Func<int, object> PrepareHook { get; set; }

        static public Action<object> StartedHook { get; set; }

        static public Action<object> CompletedHook { get; set; }

        public object PrepareInfo(int priority)
        {
            return PrepareHook == null ? null : PrepareHook(priority);
        }

        public void OnStarted(Object obj)
        {
            if (StartedHook != null)
                StartedHook(obj);
        }

        public void OnCompleted(object obj)
        {
            if (CompletedHook != null)
                CompletedHook(obj);
        }
    }
}
