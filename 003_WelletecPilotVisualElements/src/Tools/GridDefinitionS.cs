/*
 * Serializable record of one Grid row or column: its index, its length, and whether that length is
 * star-sized rather than pixels.
 */
using System;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    [Serializable]
    public class GridDefinitionS
    {
        public int Index { get; set; }
        public double Lenght { get; set; }
        public bool IsStar { get; set; }
    }
}
