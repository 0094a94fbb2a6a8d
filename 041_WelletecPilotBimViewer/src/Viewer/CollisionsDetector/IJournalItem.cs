/*
 * Read-only view of a journal: nullable Id and State, the source data object, and an in-progress
 * flag.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalItem 
    {
        Guid? Id { get; }

        IDataObject Source { get; }

        ServerOperationStatus? State { get; }

        bool IsInProgressState { get; }
    }
}
