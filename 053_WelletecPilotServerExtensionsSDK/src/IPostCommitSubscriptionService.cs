/*
 * Obsolete subscription point; according to its attribute, registered listeners receive
 * PostCommitAsync without subscribing here.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [Obsolete("There is no need to subscribe to PostCommit. PostCommitAsync will be called for each registered IPostCommitListener.")]
    public interface IPostCommitSubscriptionService
    {
        void SubscribePostCommit(IPostCommitListener listener);
    }
}
