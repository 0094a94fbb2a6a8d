/*
 * Queues a changeset along with the function that will process it and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IChangesetQueue
    {
        Task EnqueueChangesetAsync(DChangesetData changesetData, System.Func<DChangesetData, CancellationToken, Task> processFunc, CancellationToken ct);
    }
}
