using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The colours of a touch point (a remark's marker) as the renderer takes them; the viewer picks
    /// one by remark type and passes it through.
    /// </summary>
    [Serializable]
    public class TouchPointColorSchemeClass
    {
    }
}
