/*
 * Four independent settable flags; nothing in the type keeps them mutually exclusive.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
    public interface ICompareMode
    {
        bool IsManual { get; set; }
        bool IsText { get; set; }
        bool IsOverlay { get; set; }
        bool IsByPages { get; set; }
    }
}
