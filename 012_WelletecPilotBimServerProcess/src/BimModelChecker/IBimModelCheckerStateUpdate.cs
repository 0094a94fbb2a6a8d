/*
 * Async journal updates made while a model check runs. State and progress calls also carry the
 * operation builder, so the journal and the server operation move together. SetErrorAsync takes
 * only the id and text.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    internal interface IBimModelCheckerStateUpdate
    {
        Task UpdateJournalStateAsync(Guid journalId, ServerOperationStatus state, IOperationBuilder operationBuilder);
        Task UpdateJournalProgressAsync(Guid journalId, int total, int processed, int successes, int failed, IOperationBuilder operationBuilder);
        Task SetErrorAsync(Guid journalId, string errorText);
    }
}
