/*
 * Queued-changeset event payload that adds nothing and forwards both counts unchanged to its base.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ChangesetQueuedEventArgs : ChangesetIndexQueueEventArgs
    {
        public ChangesetQueuedEventArgs(int queuedTasksCount, int changedChangesCount) : base(queuedTasksCount, changedChangesCount)
        {

        }
    }
}
