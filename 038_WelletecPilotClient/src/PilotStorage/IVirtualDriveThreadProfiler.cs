/*
 * Hooks around queued work: build per-call data from its priority, then report start and
 * completion.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IVirtualDriveThreadProfiler
    {
        object PrepareInfo(int priority);
        void OnStarted(object obj);
        void OnCompleted(object obj);
    }
}
