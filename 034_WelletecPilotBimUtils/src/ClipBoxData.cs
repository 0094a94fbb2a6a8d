using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A section box of the scene as the renderer hands it out and takes it back (GetClipBoxesData,
    /// AddClipBox); the viewer passes it through without reading it.
    /// </summary>
    [Serializable]
    public class ClipBoxData
    {
    }
}
