using System;

namespace Welletec.Pilot.VisualElements.Tools
{
    [Serializable]
    public class GridStarDefinitionS
    {
        public int Index { get; set; }
        public double StarLenght { get; set; }
    }
}
