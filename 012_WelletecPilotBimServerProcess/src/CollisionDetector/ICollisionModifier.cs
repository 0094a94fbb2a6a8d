/*
 * Edits collision journals by id: results with a snapshot flag, state, progress, operation id,
 * issue total, update time and error text. ApplyAsync is the separate step that applies them.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    public interface ICollisionModifier
    {
        void UpdateResults(Guid journalId, ICollisionResults result, bool createSnapshot);
        bool UpdateState(Guid journalId, ServerOperationStatus state);
        bool UpdateProgress(Guid journalId, int total, int processed, int issuesFound);
        bool SetOperationId(Guid journalId, Guid operationId);
        bool SetTotalIssuesCount(Guid journalId, int issuesCount);
        bool SetUpdated(Guid journalId, DateTime updated);
        void SetError(Guid journalId, string errorText);
        Task ApplyAsync();
        /// <summary>
        /// Returns stored results and reports through the out flag whether a snapshot is still to
        /// be created.
        /// </summary>
        ICollisionResults GetResults(Guid journalId, out bool needToCreateSnapshot);
    }
}
