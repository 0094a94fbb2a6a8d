/*
 * Serializable size of one grid row or column: its index, its length and whether it is star or
 * pixel.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class GridDefinitionS
    {
        public int Index { get; set; }

        public double Length { get; set; }

        public bool IsStar { get; set; }
    }
}
