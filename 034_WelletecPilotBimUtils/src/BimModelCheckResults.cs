using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The result file of a model check: one result per checked analytic schema, the folder tree
    /// of the schemas and the pass and fail totals.
    /// </summary>
    [ProtoContract]
    public class BimModelCheckResults
    {
        [ProtoMember(1)]
        public Guid ModelId { get; set; }

        [ProtoMember(2)]
        public DateTime Updated { get; set; }

        [ProtoMember(3)]
        public int TotalSuccessed { get; set; }

        [ProtoMember(4)]
        public int TotalFailed { get; set; }

        [ProtoMember(5)]
        public List<AnalyticSchemaCheckResult> AnalyticSchemaResults { get; set; } = new List<AnalyticSchemaCheckResult>();

        [ProtoMember(6)]
        public List<AnalyticSchemaStructure> AnalyticSchemaStructureNode { get; set; } = new List<AnalyticSchemaStructure>();
    }

    /// <summary>
    /// The check of one analytic schema: per requirement name, the elements checked and their
    /// status.
    /// </summary>
    [ProtoContract]
    public class AnalyticSchemaCheckResult
    {
        [ProtoMember(1)]
        public Guid SchemaId { get; set; }

        [ProtoMember(2)]
        public Guid SchemaFolderId { get; set; }

        [ProtoMember(3)]
        public string AnalyticSchemaName { get; set; }

        [ProtoMember(4)]
        public string Instruction { get; set; }

        [ProtoMember(5)]
        public Dictionary<string, List<BimModelCheckResult>> CheckResults { get; set; } = new Dictionary<string, List<BimModelCheckResult>>();

        [ProtoMember(6)]
        public int ApplicabilitySelectionCount { get; set; }

        [ProtoMember(7)]
        public int SuccessfulRequirementsCount { get; set; }
    }

    /// <summary>
    /// A folder of analytic schemas and its subfolders.
    /// </summary>
    [ProtoContract]
    public class AnalyticSchemaStructure
    {
        public AnalyticSchemaStructure(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        /// <summary>
        /// For protobuf-net and JSON deserialization.
        /// </summary>
        public AnalyticSchemaStructure()
        {
        }

        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public Guid Id { get; set; }

        [ProtoMember(3)]
        public List<AnalyticSchemaStructure> Children { get; set; } = new List<AnalyticSchemaStructure>();
    }
}
