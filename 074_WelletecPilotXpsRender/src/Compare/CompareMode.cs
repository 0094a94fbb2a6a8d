/*
 * Holds settable flags for the comparison kind: manual, text, overlay or by pages.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
    public class CompareMode : ICompareMode
    {
        public bool IsManual { get; set; }
        public bool IsText { get; set; }
        public bool IsOverlay { get; set; }
        public bool IsByPages { get; set; }
    }
}
