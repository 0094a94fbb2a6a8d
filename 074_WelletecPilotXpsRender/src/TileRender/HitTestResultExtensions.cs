/*
 * Tells whether a hit-test result flags an image but flags neither text nor a link.
 */
using System.Diagnostics.CodeAnalysis;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public static class HitTestResultExtensions
    {
        public static bool StartsImageFrame(this HitTestResult hit)
            => (hit & HitTestResult.Image) != 0 && (hit & (HitTestResult.Text | HitTestResult.Link)) == 0;
    }
}
