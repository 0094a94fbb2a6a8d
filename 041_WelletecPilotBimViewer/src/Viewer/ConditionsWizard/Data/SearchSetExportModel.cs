/*
 * Serializable export record of a search set or search set folder. SelectionRequest and
 * SearchSetReferences are serialized strings whose embedded journal and search set ids are
 * rewritten on import.
 */
using System;
using Welletec.Pilot.BimUtils.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    [Serializable]
    public class SearchSetExportModel: IConditionExportModel
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string DisplayName { get; set; }

        public string SearchRequest { get; set; }
        public string SelectionRequest { get; set; }
        public string SearchSetReferences { get; set; }
        public BimCardinality Cardinality { get; set; }
    }
}
