/*
 * Where a micromark sits: left, center or right, at the top or the bottom.
 */
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    public enum MicromarkAlignment
    {
        LeftTop,
        CenterTop,
        RightTop,
        LeftBottom,
        CenterBottom,
        RightBottom
    }
}
