/*
 * Serializable data carried between ExportModel and ImportModelAsync: one container with three
 * flat lists and, for each list, the root id that its top-level ParentId values refer to.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard
{
    [Serializable]
    public class ExportConditionsModel
    {
        public Guid SchemaMainParent { get; set; }
        public Guid SearchSetMainParent { get; set; }
        public Guid JournalMainParent { get; set; }

        public List<AnalyticSchemaExportModel> SchemaExportModels { get; set; } =
            new List<AnalyticSchemaExportModel>();

        public List<SearchSetExportModel> SearchSetExportModels { get; set; } = new List<SearchSetExportModel>();

        public List<CollisionJournalExportModel> CollisionJournalModels { get; set; } =
            new List<CollisionJournalExportModel>();
    }

    [Serializable]
    public class AnalyticSchemaExportModel
    {
        /// <summary>
        /// ParentId is the exported id of the parent, either another entry's Id or SchemaMainParent
        /// for top-level items.
        /// </summary>
        public Guid ParentId { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Search-set ids as exported; set only for schemas and remapped on import.
        /// </summary>
        public List<Guid> ApplicabilitySearchSets { get; set; }
        public List<Guid> RequirementSearchSets { get; set; }
        public AnalyticSchemaType ModelType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Set to -1 when the source object had no minOccures or maxOccures attribute.
        /// </summary>
        public long MinOccurs { get; set; }
        public long MaxOccurs { get; set; }
    }

    [Serializable]
    public class SearchSetExportModel
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Null for folders.
        /// </summary>
        public string SearchRequest { get; set; }
        public string SelectionRequest { get; set; }
        public BimCardinality Cardinality { get; set; }
    }

    [Serializable]
    public class CollisionJournalExportModel
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Search-set ids from relations named bimRelationA and bimRelationB respectively; ids not
        /// found on import are dropped.
        /// </summary>
        public List<Guid> Left { get; set; }
        public List<Guid> Right { get; set; }
        public double WeakDistance { get; set; }
        public bool IsCheckingVoids { get; set; }
        public bool IsStartAutomatically { get; set; }
    }
}
