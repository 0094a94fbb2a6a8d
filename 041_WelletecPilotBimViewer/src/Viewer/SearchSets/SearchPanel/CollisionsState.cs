/*
 * Holds collision journals as text keyed by Guid, starting as an empty dictionary.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class CollisionsState
    {
        public IReadOnlyDictionary<Guid, string> Journals { get; set; } = new Dictionary<Guid, string>();
    }
}
