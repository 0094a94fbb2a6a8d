using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// One element of a model part as stored in the nodes table. The protobuf member numbers are
    /// those of the data already stored (see ModelMetadataVersionUpdaterV7.ObsoleteIfcNode); Guid,
    /// revision, state and attributes are kept in their own columns and tables, not in the blob.
    /// </summary>
    [ProtoContract]
    public class IfcNode : INode
    {
        [ProtoMember(1)]
        public Dictionary<Guid, List<MeshProperties>> MeshesProperties { get; set; }

        [ProtoMember(2)]
        public Guid ParentGuid { get; set; }

        [ProtoMember(3)]
        public string Name { get; set; }

        [ProtoMember(4)]
        public string Type { get; set; }

        [ProtoMember(5)]
        public string RepresentationType { get; set; }

        [ProtoMember(6)]
        public string RepresentationStatus { get; set; }

        /// <summary>
        /// Attributes as text, written by the oldest database format only.
        /// </summary>
        [ProtoMember(7)]
        public string OldAttributes { get; set; }

        [ProtoMember(8, IsPacked = true)]
        public List<IfcType> RepresentationTypeEnum { get; set; }

        [ProtoMember(9)]
        public IfcRepresentationStatus RepresentationStatusFlag { get; set; }

        [ProtoMember(10)]
        public GridObject GridObject { get; set; }

        public Guid Guid { get; set; }

        public IModelPartInfo ModelPartInfo { get; set; }

        public IfcNodeState ObjectState { get; set; }

        public DateTime Revision { get; set; }

        public ElementPropertySet[] Attributes { get; set; }

        /// <summary>
        /// The colour a style gives the element (packed as SerializeColor packs it), unset when none.
        /// </summary>
        public uint? StyledColor { get; set; }

        public bool VisibleOnScreen { get; set; }

        public IfcNode WithId(Guid id)
        {
            Guid = id;
            return this;
        }

        public IfcNode WithParentId(Guid parentId)
        {
            ParentGuid = parentId;
            return this;
        }

        public IfcNode WithModelPartInfo(IModelPartInfo modelPartInfo)
        {
            ModelPartInfo = modelPartInfo;
            return this;
        }

        public IfcNode WithObjectState(IfcNodeState state)
        {
            ObjectState = state;
            return this;
        }

        public IfcNode WithRevision(DateTime revision)
        {
            Revision = revision;
            return this;
        }

        public bool IsNodeRemoved()
        {
            return ObjectState == IfcNodeState.Removed;
        }

        public IfcNode WithMeshProperties(Dictionary<Guid, List<MeshProperties>> meshesProperties)
        {
            MeshesProperties = meshesProperties;
            return this;
        }

        /// <summary>
        /// The node's id together with its model part.
        /// </summary>
        public IfcNodeId Id()
        {
            return new IfcNodeId(Guid, ModelPartInfo?.Id ?? Guid.Empty);
        }

        /// <summary>
        /// The model's top node: it has no parent and is the IFC project or the container node of
        /// another 3D format.
        /// </summary>
        public bool IsRootNode()
        {
            return ParentGuid == Guid.Empty
                   && (Type == "IfcProject" || Type == "Other3DModel" || BimOther3DModelNames.IsTypeNameExists(Type));
        }

        /// <summary>
        /// A model part folder of the coordination model (041's BimCoordinationModelFolder names its node so).
        /// </summary>
        public bool IsFolderNode()
        {
            return Type == "ModelPartFolder";
        }

        /// <summary>
        /// The value searched and shown as the element's type.
        /// </summary>
        public string GetTypeValue()
        {
            return Type;
        }

        /// <summary>
        /// The set of properties every element carries, built from the node itself.
        /// </summary>
        public ElementPropertySet CommonAttributes(string categoryName)
        {
            var properties = new List<ElementProperty>
            {
                new ElementProperty { Name = PropertyNames.Name, Value = Name },
                new ElementProperty { Name = PropertyNames.Type, Value = GetTypeValue() },
                new ElementProperty { Name = PropertyNames.GlobalId, Value = IfcGuid.ToIfcGuid(Guid) },
                new ElementProperty { Name = PropertyNames.GlobalIdReadable, Value = Guid }
            };
            if (ParentGuid != Guid.Empty)
                properties.Add(new ElementProperty { Name = PropertyNames.ParentId, Value = ParentGuid });
            if (ModelPartInfo != null)
                properties.Add(new ElementProperty { Name = PropertyNames.ModelPartName, Value = ModelPartInfo.ModelPartName });

            return new ElementPropertySet { Name = categoryName, Properties = properties.Where(p => p.Value?.Value != null).ToArray() };
        }

        public ElementPropertySet CommonAttributes(string categoryName, DateTime created, DateTime modified)
        {
            var set = CommonAttributes(categoryName);
            set.Properties = set.Properties
                .Concat(new[]
                {
                    new ElementProperty { Name = "Created", Value = created },
                    new ElementProperty { Name = "Modified", Value = modified }
                })
                .ToArray();
            return set;
        }
    }
}
