/*
 * Sets results, state, progress counts, operation id, update time and error text on model-check
 * journals. ApplyAsync is the separate step that applies the pending changes.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    public interface IBimModelCheckerModifier
    {
        /// <summary>
        /// Unlike the other members, this takes the journal object itself rather than its id.
        /// </summary>
        void SetResults(INObject journal, BimModelCheckResults clientBimModelCheckResults);
        bool UpdateState(Guid journalId, ServerOperationStatus state);
        bool UpdateProgress(Guid journalId, int total, int processed, int successes, int failed);
        bool SetOperationId(Guid journalId, Guid operationId);
        bool SetUpdated(Guid journalId, DateTime updated);
        void SetError(Guid journalId, string errorText);
        Task ApplyAsync();
    }
}
