/*
 * Checks a target object by id asynchronously, yielding a bool, and takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.ClientCore
{
    public interface INumeratorsAppliedVerificationService
    {
        Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken);
    }
}
