/*
 * Serializable export record for one node of the analytic schema tree: its type, parent link,
 * occurrence bounds, and the ids of the search sets it applies and requires.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    [Serializable]
    public class AnalyticSchemaExportModel
    {
        public Guid ParentId { get; set; }
        public Guid Id { get; set; }
        public List<Guid> ApplicabilitySearchSets { get; set; }
        public List<Guid> RequirementSearchSets { get; set; }
        public AnalyticSchemaType ModelType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public long MinOccurs { get; set; }
        public long MaxOccurs { get; set; }
    }
    
}
