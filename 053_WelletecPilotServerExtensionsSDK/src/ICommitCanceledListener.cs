/*
 * Async callback that receives the identity of a changeset whose commit was canceled.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface ICommitCanceledListener
    {
        Task CommitCanceledAsync(Guid changesetIdentity);
    }
}
