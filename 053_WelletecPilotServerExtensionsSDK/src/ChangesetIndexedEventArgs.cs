/*
 * Event payload that adds no state and passes both counts straight to its base constructor.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ChangesetIndexedEventArgs : ChangesetIndexQueueEventArgs
    {
        public ChangesetIndexedEventArgs(int queuedTasksCount, int changedChangesCount) : base(queuedTasksCount, changedChangesCount)
        {

        }
    }
}
