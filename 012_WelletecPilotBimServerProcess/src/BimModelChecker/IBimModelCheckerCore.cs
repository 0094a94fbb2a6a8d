/*
 * Work behind a model check. The queue calls OnCheckerOperationCreated before enqueueing, then
 * OnCheckerOperationQueuedAsync, while CheckModelAsync runs on a worker. All three receive the
 * same operation builder.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    internal interface IBimModelCheckerCore
    {
        System.Threading.Tasks.Task CheckModelAsync(Guid journalId, IOperationBuilder operationBuilder);
        void OnCheckerOperationCreated(Guid objectId, IOperationBuilder operationBuilder);
        System.Threading.Tasks.Task OnCheckerOperationQueuedAsync(Guid objectId, IOperationBuilder operationBuilder);
    }
}
