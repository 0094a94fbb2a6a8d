using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// The coordination model open in a viewer tab: its loaded model parts and the attributes of
    /// their nodes, in the current and, while comparing, in the compared version.
    /// </summary>
    public interface ICoordinationModel
    {
        /// <summary>
        /// Null until a coordination model is open.
        /// </summary>
        Guid? CoordinationModelId { get; }

        bool InCompareMode { get; }

        bool IsModelPartLoaded(Guid modelPartId);

        Task ReloadModelPartsAsync(IEnumerable<Guid> modelPartIds);

        ElementPropertySet[] GetNodeAttributes(IfcNodeId nodeId);

        ElementPropertySet[] GetNodeAttributesForComparedVersion(IfcNodeId nodeId);

        ElementPropertySet[] GetNodeCoordinationAttributes(IfcNodeId nodeId);

        void ApplyNodeCoordinationAttributesChanges(IfcNodeId nodeId, EditableElementProperty[] editedAttributes);
    }
}
