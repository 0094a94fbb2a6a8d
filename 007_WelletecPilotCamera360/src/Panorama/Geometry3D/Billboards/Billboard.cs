/*
 * Describes a screen-facing quad: a 3D anchor point, Left/Right/Top/Bottom extents around it and
 * two depth offsets. BillboardGeometryBuilder multiplies the extents and DepthOffset by the
 * projected anchor's W, so they act as screen-unit offsets. WorldDepthOffset is added in
 * projection space instead.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Billboards
{
    public class Billboard
    {
        internal Point3D Position;
        internal double Left, Right;
        internal double Top, Bottom;
        internal double DepthOffset;
        internal double WorldDepthOffset;

        /// <summary>
        /// Square of side size centred on the anchor; for example, size 10 gives Left = Top = -5
        /// and Right = Bottom = 5.
        /// </summary>
        public Billboard(Point3D position,
                         double size,
                         double depthOffset,
                         double worldDepthOffset = 0)
        {
            double offset = size/2;
            this.Position = position;
            this.Left = -offset;
            this.Right = offset;
            this.Top = -offset;
            this.Bottom = offset;
            this.DepthOffset = depthOffset;
            this.WorldDepthOffset = worldDepthOffset;
        }

        /// <summary>
        /// Alignment picks which edge sits on the anchor. With width 20, Left alignment gives
        /// offsetX 0, so the quad spans 0..20; Right gives -20..0; Center gives -10..10. Top,
        /// Bottom and Center map to Top/Bottom in the same way with height.
        /// </summary>
        public Billboard(Point3D position, double width = 1, double height = 1,
                         HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
                         VerticalAlignment verticalAlignment = VerticalAlignment.Center,
                         double depthOffset = 0,
                         double worldDepthOffset = 0)
        {
            double offsetX = -0.5;
            if (horizontalAlignment == HorizontalAlignment.Left) offsetX = 0;
            if (horizontalAlignment == HorizontalAlignment.Right) offsetX = -1;

            double offsetY = -0.5;
            if (verticalAlignment == VerticalAlignment.Top) offsetY = 0;
            if (verticalAlignment == VerticalAlignment.Bottom) offsetY = -1;

            double xOffsetWidth = offsetX*width;
            double yOffsetHeight = offsetY * height;

            this.Position = position;
            this.Left = xOffsetWidth;
            this.Right = xOffsetWidth + width;
            this.Top = yOffsetHeight;
            this.Bottom = yOffsetHeight + height;
            this.DepthOffset = depthOffset;
            this.WorldDepthOffset = worldDepthOffset;
        }
    }
}
