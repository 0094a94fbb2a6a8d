/*
 * Describes the horizontal edge an element is anchored to: a path name, the canvas attached
 * property, an offset and an alignment. AddHorizontalOffset shifts the offset, and ClearOpposite
 * clears the other side.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Tools
{
    internal interface IHorizontalSide
    {
        string HorizontalPath { get; }
        DependencyProperty CanvasHorizontalSide { get; }
        double HorizontalOffset { get; }
        HorizontalAlignment HorizontalAlignment { get; }
        void AddHorizontalOffset(double offsetX);
        void ClearOpposite();
    }
}
