using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// State and stage of a BIM server operation, kept by number in the operations journal
    /// (status_code) and sent to the clients. The first six are the states; the rest are the
    /// processing stages the parsers report with their progress. The parts name some states in
    /// more than one way (Done, Finished for Complete and so on): those names share one value.
    /// </summary>
    [ProtoContract]
    public enum ServerOperationStatus
    {
        Queued = 0,
        InQueue = Queued,
        WaitingInQueue = Queued,

        Processing = 1,
        InProgress = Processing,
        Running = Processing,

        Complete = 2,
        Completed = Complete,
        Done = Complete,
        Finished = Complete,

        Error = 3,
        Failed = Error,

        /// <summary>
        /// Cancelled before it started.
        /// </summary>
        Cancel = 4,
        Canceled = Cancel,
        Cancelled = Cancel,

        /// <summary>
        /// Stopped while running, or left unfinished by a previous run of the server.
        /// </summary>
        Aborted = 5,
        Stopped = Aborted,

        /// <summary>
        /// States the viewer's model checker journal reads: held, finishing, being cancelled,
        /// and put back into the queue to be run again.
        /// </summary>
        Paused = 6,
        Completing = 7,
        Canceling = 8,
        CancellationRequested = Canceling,
        QueuedForRestart = 9,

        FileLoading = 10,
        ModelCreate = 11,
        MeshCreate = 12,
        MeshMerge = 13,
        MeshOptimize = 14,
        IndexWrite = 15,
        SavingToServer = 16,
        Applying = 17,
        BarModelCreate = 18,
        BarPipeCreate = 19,
        BarProfileAndNodeCreate = 20,
        UpdatingModelMetadata = 21,
        Composing = 22,
        BuildingPointCloudHierarchy = 23,
        IndexingPointCloud = 24,

        /// <summary>
        /// Stages of the collision detection and the model checker, as the viewer shows them.
        /// </summary>
        ReadingData = 25,
        BuildingSolids = 26,
        SavingGeometry = 27,
        Detection = 28,
        DetectionWithFilter = 29
    }
}
