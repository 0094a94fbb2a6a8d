using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// State and stage of a BIM server operation, kept by number in the operations journal
    /// (status_code), in the detection and check journals (issuesDetectionProcessState) and sent to
    /// the clients. 2-6 are the stage numbers the collision detector and the model checker pass as
    /// int (034 CollisionDetectorState, BimModelCheckState); the states follow them, then the
    /// stages the parsers report with their progress. The parts name some states in more than one
    /// way (Done, Finished for Complete and so on): those names share one value.
    /// </summary>
    [ProtoContract]
    public enum ServerOperationStatus
    {
        Queued = 0,
        InQueue = Queued,
        WaitingInQueue = Queued,

        Processing = 1,
        InProgress = Processing,

        /// <summary>
        /// Stages of the collision detection and the model checker: loading the model objects for
        /// the search, building the solids and their box tree, detection (checking), saving.
        /// </summary>
        ReadingData = 2,
        BuildingSolids = 3,
        BuildingTree = 4,
        Detection = 5,
        Running = Detection,
        SavingGeometry = 6,

        Complete = 7,
        Completed = Complete,
        Done = Complete,
        Finished = Complete,

        Error = 8,
        Failed = Error,

        /// <summary>
        /// Cancelled before it started.
        /// </summary>
        Cancel = 9,
        Canceled = Cancel,
        Cancelled = Cancel,

        /// <summary>
        /// Stopped while running, or left unfinished by a previous run of the server.
        /// </summary>
        Aborted = 10,
        Stopped = Aborted,

        /// <summary>
        /// States the viewer's model checker journal reads: held, finishing, being cancelled,
        /// and put back into the queue to be run again.
        /// </summary>
        Paused = 11,
        Completing = 12,
        Canceling = 13,
        CancellationRequested = Canceling,
        QueuedForRestart = 14,
        DetectionWithFilter = 15,

        FileLoading = 16,
        ModelCreate = 17,
        MeshCreate = 18,
        MeshMerge = 19,
        MeshOptimize = 20,
        IndexWrite = 21,
        SavingToServer = 22,
        Applying = 23,
        BarModelCreate = 24,
        BarPipeCreate = 25,
        BarProfileAndNodeCreate = 26,
        UpdatingModelMetadata = 27,
        Composing = 28,
        BuildingPointCloudHierarchy = 29,
        IndexingPointCloud = 30
    }
}
