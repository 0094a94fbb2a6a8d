/*
 * Placement data for a graphic layer element: ids, offsets, scale, angle and position id are
 * read-only, while the alignments and content type can be set.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    public interface IGraphicLayerElement
    {
       Guid ElementId { get; }
       Guid ContentId { get; }
       double OffsetY { get; }
       double OffsetX { get; }
       Point Scale { get; }
       double Angle { get; }
       int PositionId { get; }
       VerticalAlignment VerticalAlignment { get; set; }
       HorizontalAlignment HorizontalAlignment { get; set; }
       string ContentType { get; set; }
    }
}
