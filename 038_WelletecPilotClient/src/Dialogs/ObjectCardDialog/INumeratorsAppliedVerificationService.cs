/*
 * Asynchronously verifies a single target by its identifier, with cancellation, and yields a bool
 * result.
 */
namespace Welletec.Pilot.Client.Dialogs.ObjectCardDialog
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface INumeratorsAppliedVerificationService
    {
        Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken);
    }
}
