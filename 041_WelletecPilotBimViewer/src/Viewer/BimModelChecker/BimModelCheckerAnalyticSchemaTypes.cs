/*
 * Plain data holders for model-checker state. Schema and folder states share a name and Guid id
 * through a common base, and the schema state adds a description, occurrence bounds and two item
 * lists.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{

    public class BimModelCheckerAnalyticSchemaStateBase
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
    }

    public class BimModelCheckerAnalyticSchemaFolderState: BimModelCheckerAnalyticSchemaStateBase
    {
    }

    public class BimModelCheckerAnalyticSchemaState: BimModelCheckerAnalyticSchemaStateBase
    {
        public string Description { get; set; }
        /// <summary>
        /// Both bounds start at -1 unless a caller sets them.
        /// </summary>
        public long MinOccures { get; set; } = -1;
        public long MaxOccures { get; set; } = -1;
        /// <summary>
        /// Both lists start empty rather than null, so items can be added at once.
        /// </summary>
        public List<BimModelCheckerSearchItem> OldApplicability { get; set; } = new List<BimModelCheckerSearchItem>();
        public List<BimModelCheckerSearchItem> OldRequirements { get; set; } = new List<BimModelCheckerSearchItem>();
    }

    public class BimModelCheckerJournalState
    {
        public string Name { get; set; }
        public bool AutoRunFlag { get; set; }
    }
}
