using System.Windows;

namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// One drawing difference of a page: where it lies (page units) and the PNG mask of the
    /// pixels that differ inside it, which the adorner tints with the difference colour.
    /// </summary>
    public class OverlayDiff
    {
        public OverlayDiff(Rect rect, byte[] mask)
        {
            Rect = rect;
            Mask = mask;
        }

        public Rect Rect { get; }

        public byte[] Mask { get; }
    }
}
