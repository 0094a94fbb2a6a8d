/*
 * A protobuf-serializable result of checking one IFC node: its id, name, type and an integer
 * status.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using ProtoBuf;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;

namespace Welletec.Pilot.BimUtils
{
    [ProtoContract]
    public class BimModelCheckResult
    {
        public BimModelCheckResult(IfcNodeId targetNodeId, string targetNodeName, int targetNodeType, int status)
        {
            TargetNodeId = targetNodeId;
            TargetNodeName = targetNodeName;
            // The int is cast to IfcType without a range check, so a value with no named member is
            // kept as is.
            TargetNodeType = (IfcType)targetNodeType;
            Status = status;
        }

        public BimModelCheckResult()
        {
        }

        /// <summary>
        /// Members are written under these field numbers, so changing one stops earlier data from
        /// reading back.
        /// </summary>
        [ProtoMember(1)]
        public IfcNodeId TargetNodeId { get; set; }

        [ProtoMember(2)]
        public string TargetNodeName { get; set; }

        [ProtoMember(3)]
        public IfcType TargetNodeType { get; set; }

        [ProtoMember(4)]
        public int Status { get; set; }
    }
}
