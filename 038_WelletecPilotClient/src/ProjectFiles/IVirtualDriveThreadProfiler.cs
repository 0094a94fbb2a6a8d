/*
 * PrepareInfo returns an opaque object, later passed to OnStarted and OnCompleted.
 */
namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IVirtualDriveThreadProfiler
    {
        object PrepareInfo(int priority);
        void OnStarted(object obj);
        void OnCompleted(object obj);
    }
}
