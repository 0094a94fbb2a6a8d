/*
 * An ICameraPosition2 snapshot of a camera position: the constructor copies every value once, and
 * the properties are get-only, so later changes to the source are not reflected. The source's
 * ViewX, ViewY and ViewZ become PivotX, PivotY and PivotZ.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.SDK
{
    public class CameraPosition2 : ICameraPosition2
    {
        public CameraPosition2(Welletec.Pilot.BimUtils.CameraPosition cameraPosition)
        {
            X = cameraPosition.X;
            Y = cameraPosition.Y;
            Z = cameraPosition.Z;
            EyeX = cameraPosition.EyeX;
            EyeY = cameraPosition.EyeY;
            EyeZ = cameraPosition.EyeZ;
            PivotX = cameraPosition.ViewX;
            PivotY = cameraPosition.ViewY;
            PivotZ = cameraPosition.ViewZ;
            Angle = cameraPosition.Angle;
        }

        public double X { get; }
        
        public double Y { get; }

        public double Z { get; }

        public float EyeX { get; }

        public float EyeY { get; }

        public float EyeZ { get; }

        public double PivotX { get; }

        public double PivotY { get; }

        public double PivotZ { get; }

        public float Angle { get; }
    }
}
