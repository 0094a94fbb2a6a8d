using ProtoBuf;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// What an operation does; the numbers follow the server's ProcessType. Collision detection
    /// and the model check are each named in two ways by their callers.
    /// </summary>
    [ProtoContract]
    public enum ServerOperationKind
    {
        CreateBimModel = 1,
        UpdateBimModel = 2,
        RebuildBimModel = 3,
        CollisionsDetection = 5,
        MeshProcessing = CollisionsDetection,
        BimModelCheck = 6,
        ModelChecker = BimModelCheck,
        UpdateMetadata = 7
    }
}
