/*
 * Asynchronous, cancellable check of one target id that resolves to a bool, offered as a service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface INumeratorsAppliedVerificationService
    {
        Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken);
    }
}
