/*
 * Vertical counterpart of IHorizontalSide: anchor path, canvas property, offset and alignment,
 * with the offset added in steps and the opposite side cleared.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Tools
{
    internal interface IVerticalSide
    {
        string VerticalPath { get; }
        DependencyProperty CanvasVerticalSide { get; }
        double VerticalOffset { get; }
        VerticalAlignment VerticalAlignment { get; }
        void AddVerticalOffset(double offsetY);
        void ClearOpposite();
    }
}
