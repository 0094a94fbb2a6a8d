/*
 * Three choices for a publish controller: None, Commit, or CommitAndPublish.
 */
namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    internal enum PublishControllerAction
    {
        None,
        Commit,
        CommitAndPublish
    }
}
