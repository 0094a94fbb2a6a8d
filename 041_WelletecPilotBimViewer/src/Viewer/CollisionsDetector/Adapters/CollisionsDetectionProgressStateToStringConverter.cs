using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.Adapters
{
    /// <summary>
    /// The text of a collision detection's state, as the operations list shows it.
    /// </summary>
    public static class CollisionsDetectionProgressStateToStringConverter
    {
        public static string Convert(ServerOperationStatus state)
        {
            switch (state)
            {
                case ServerOperationStatus.Stopped:
                    return Resources.DetectionStateStopped;
                case ServerOperationStatus.WaitingInQueue:
                    return Resources.ServerOperationStatusQueued;
                case ServerOperationStatus.ReadingData:
                    return Resources.DetectionStateReadingData;
                case ServerOperationStatus.BuildingSolids:
                    return Resources.DetectionStateBuildingSolids;
                case ServerOperationStatus.Running:
                case ServerOperationStatus.Detection:
                case ServerOperationStatus.DetectionWithFilter:
                    return Resources.DetectionStateRunning;
                case ServerOperationStatus.SavingGeometry:
                    return Resources.DetectionStateSavingResults;
                case ServerOperationStatus.Completed:
                    return Resources.DetectionStateCompleted;
                case ServerOperationStatus.Error:
                    return Resources.DetectionStateError;
                case ServerOperationStatus.Canceled:
                    return Resources.ServerOperationStatusCanceled;
                case ServerOperationStatus.CancellationRequested:
                    return Resources.ServerOperationStatusCancellationRequested;
                default:
                    return Resources.ServerOperationStatusUndefined;
            }
        }
    }
}
