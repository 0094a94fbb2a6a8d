using System;

namespace Welletec.Pilot.ThreeDStorageLinux.Themes.Tools
{
    /// <summary>
    /// Schedule hands over an action to run later, and Stop is the separate call that ends
    /// scheduling.
    /// </summary>
    public interface IDelayedExecutor
    {
        void Schedule(Action action);

        void Stop();
    }
}
