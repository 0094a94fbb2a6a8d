/*
 * Flags for what lies at a point; one hit can combine text, link and image bits.
 */
using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    [Flags]
    public enum HitTestResult
    {
        None = 0,
        Text = 1,
        Link = 2,
        Image = 4
    }
}
