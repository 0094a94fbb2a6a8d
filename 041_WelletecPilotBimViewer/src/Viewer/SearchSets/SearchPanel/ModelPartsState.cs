/*
 * Carries a snapshot of model parts: their names keyed by Guid, which ids are loaded or unloaded,
 * and whether the model is the latest version. All collections start empty.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class ModelPartsState
    {
        public bool IsLatestVersion { get; set; }
        public IReadOnlyDictionary<Guid, string> ModelParts { get; set; } = new Dictionary<Guid, string>();
        public IReadOnlyCollection<Guid> LoadedModelParts { get; set; } = new HashSet<Guid>();
        public IReadOnlyCollection<Guid> UnloadedModelParts { get; set; } = new HashSet<Guid>();
    }
}
