/*
 * Asynchronously checks one target by id and yields a bool; the check can be cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface INumeratorsAppliedVerification
    {
        Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken);
    }
}
