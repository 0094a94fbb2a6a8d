using System;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
    /// <summary>
    /// A model part of the coordination model, by its id and the name it is shown under.
    /// </summary>
    public class BimModelPartKey
    {
        public BimModelPartKey(Guid id, string displayName)
        {
            ModelPartId = id;
            DisplayName = displayName;
        }

        public Guid ModelPartId { get; }

        public string DisplayName { get; }
    }
}
