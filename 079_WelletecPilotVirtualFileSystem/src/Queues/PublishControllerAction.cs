/*
 * Internal choice between doing nothing, committing, or committing and then publishing.
 */
namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    enum PublishControllerAction
    {
        None,
        Commit,
        CommitAndPublish
    }
}
