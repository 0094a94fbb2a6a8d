/*
 * A queued unit of work: its operation id and an action that takes a cancellation token.
 */
using System;
using System.Threading;
using Welletec.Pilot.BimServer.Process.ChangeProcessor;

namespace Welletec.Pilot.BimServer.Process.ProcessingQueue
{
    internal interface IProcessingOperation
    {
        Guid OperationId { get; }
        Action<CancellationToken> Operation { get; }
    }
}
