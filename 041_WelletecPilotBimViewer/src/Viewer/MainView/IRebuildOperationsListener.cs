/*
 * Per-model-part callbacks for rebuild operations: start, status text, completion, and separate
 * error messages for rebuild and update.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    public interface IRebuildOperationsListener
    {
        void OnRebuildOperationStarted(Guid modelPartId);
        void OnRebuildOperationStatus(Guid modelPartId, string newStatus);
        void OnOperationComplete(Guid modelPartId);
        void OnRebuildOperationError(Guid modelPartId, string error);
        void OnUpdateOperationError(Guid modelPartId, string error);
    }
}
