namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    /// <summary>
    /// Where and how a photo was taken, read from its file: the position on the globe (degrees,
    /// metres above sea level), the heading (degrees clockwise from north), the pitch (degrees up
    /// from the horizon) and the camera's vertical view angle (radians; 0 when not known).
    /// </summary>
    public class PhotoMetadata
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Yaw { get; set; }

        public double Pitch { get; set; }

        public double VerticalViewAngle { get; set; }
    }
}
