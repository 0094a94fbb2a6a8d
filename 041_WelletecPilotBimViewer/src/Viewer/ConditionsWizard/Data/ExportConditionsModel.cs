/*
 * Root of an exported conditions set. It holds flat lists of schemas, search sets and collision
 * journals, linked into trees by ParentId, plus the old ids of the top-level parents that import
 * starts from.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    [Serializable]
    public class ExportConditionsModel
    {
        public List<AnalyticSchemaExportModel> SchemaExportModels { get; set; } = new List<AnalyticSchemaExportModel>();
        public List<SearchSetExportModel> SearchSetExportModels { get; set; } = new List<SearchSetExportModel>();
        public List<CollisionJournalExportModel> CollisionJournalModels { get; set; } = new List<CollisionJournalExportModel>();
        public Guid SchemaMainParent { get; set; }
        public Guid SearchSetMainParent { get; set; }
        public Guid JournalMainParent { get; set; }
    }
}
