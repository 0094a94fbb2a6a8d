/*
 * Messages-queued payload that forwards messagesCount then queuedTasksCount to its base unchanged
 * and adds no state.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class MessagesQueuedForIndexEventArgs : MessagesIndexQueueEventArgs
    {
        public MessagesQueuedForIndexEventArgs(int messagesCount, int queuedTasksCount) : base(messagesCount, queuedTasksCount)
        {
        }
    }
}
