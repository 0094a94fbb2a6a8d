/*
 * Serializable export record of a collision journal or journal folder. Left and Right hold search
 * set ids, which import remaps to new ids and drops when no mapping exists.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    [Serializable]
    public class CollisionJournalExportModel: IConditionExportModel
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public bool IsFolder { get; set; }
        public string DisplayName { get; set; }

        public List<Guid> Left { get; set; }
        public List<Guid> Right { get; set; }

        public double WeakDistance { get; set; }
        public bool IsCheckingVoids { get; set; }
        public bool IsStartAutomatically { get; set; }
        public bool IsCheckSpaces { get; set; }
        public bool IsIncludeDescendants { get; set; }
    }
}
