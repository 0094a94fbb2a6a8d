/*
 * Internal callbacks for metadata update operations, keyed by operation Guid: start, completion
 * and error text.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater
{
    internal interface IOperationsListener
    {
        void OnMetadataUpdateOperationStarted(Guid operationId);
        void OnMetadataUpdateOperationComplete(Guid operationId);
        void OnMetadataUpdateOperationError(Guid operationId, string error);
    }
}
