/*
 * Extends the CameraPosition2 snapshot for ICameraPosition3 by also copying UpX, UpY and UpZ from
 * the same source object.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.SDK
{
    public class CameraPosition3 : CameraPosition2, ICameraPosition3
    {
        public CameraPosition3(Welletec.Pilot.BimUtils.CameraPosition cameraPosition) : base(cameraPosition)
        {
            UpX = cameraPosition.UpX;
            UpY = cameraPosition.UpY;
            UpZ = cameraPosition.UpZ;
        }

        public float UpX { get; }

        public float UpY { get; }

        public float UpZ { get; }
    }
}
