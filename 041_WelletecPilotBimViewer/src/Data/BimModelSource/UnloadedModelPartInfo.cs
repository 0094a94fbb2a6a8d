/*
 * Represents a model part that is not loaded, whose state is unloaded, failed or loading, with a
 * message. Most properties read through to the source data object, so the name and type follow it,
 * and IsLoaded is always false. Initialize registers the part with the update data service as a
 * single node.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    enum UnloadedModelPartState
    {
        Unloaded,
        Exception,
        Loading,
    }

    class UnloadedModelPartInfo: IModelPartInfo
    {
        public ModelPartPlacement Placement { get; } = ModelPartPlacement.EmptyModelPartPlacement();
        public IDataObject Source { get; }
        public Guid Id => Source.Id;
        public string ModelPartName => Source.DisplayName;
        public bool IsIfc { get; }
        public int? TypeId => Source.Type?.Id;
        public string TypeTitle => Source.Type?.Title;
        public bool IsLoaded => false;
        public IfcNodeId IfcNodeId { get; }        
        public Guid[] ShortcutIds { get; set; }
        public UnloadedModelPartState State { get; }
        public string Message { get; }

        public UnloadedModelPartInfo(IDataObject dataObject, Guid[] shortcutIds, bool isIfc, IfcNodeId ifcNodeId, UnloadedModelPartState state, string message)
        {
            Source = dataObject;
            IsIfc = isIfc;
            ShortcutIds = shortcutIds;
            IfcNodeId = ifcNodeId;
            State = state;
            Message = message;
        }

        public void Initialize(IUpdateDataService updateDataService)
        {
            var ifcNode = new IfcNode
            {
                ModelPartInfo = this,
                Guid = this.IfcNodeId.NodeId,
                Name = this.ModelPartName,
                Type = this.IsIfc ? "IfcProject" : "Other3DModel",
            };

            // Adds one node that points back to this info, typed "IfcProject" for IFC parts and
            // "Other3DModel" otherwise, at the origin with an empty placement.
            updateDataService.AddOrUpdateNodes(new[] { ifcNode }, new Vector3d(0,0,0), ModelPartPlacement.EmptyModelPartPlacement());
        }
    }
}
