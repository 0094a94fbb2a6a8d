using System;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// One open tab of the client: its type, the ids selected in it (for an extension tab, the
    /// extension's id), the extension's own state and title, and whether it was active.
    /// </summary>
    [Serializable]
    public class TabS
    {
        public TabType TabType { get; set; }

        public GuidListS Selection { get; set; }

        public string Tag { get; set; }

        public string Title { get; set; }

        public bool IsActive { get; set; }
    }
}
