/*
 * Declares the asynchronous check that a target object's numerators have been applied, and the
 * callback a finished verification reports through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Dialogs.ObjectCardDialog
{
    internal interface IVerificationCompleted
    {
        void Completed(INumeratorsAppliedVerification verificator);
    }

    public interface INumeratorsAppliedVerification
    {
        Task<bool> Verify(Guid targetId, CancellationToken cancellationToken);
    }
}
