using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.RealView.Browser
{
    /// <summary>
    /// A photo's place in the model: X, Y, Z in the model's metres, and the view direction as yaw
    /// (radians clockwise from the model's +Y axis) and pitch (radians up from the horizon).
    /// InvertedYaw is the yaw counted the other way round, as the renderer's scene objects take it.
    /// </summary>
    public class PhotoPosition
    {
        private const double EARTH_RADIUS = 6378137.0;

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public double Yaw { get; private set; }

        public double Pitch { get; private set; }

        public double InvertedYaw => -Yaw;

        /// <summary>
        /// Places the photo against the model's geo reference: its offset from the reference point
        /// on the globe (north, east, up) is turned by the model's true north and moved by the
        /// reference point's model coordinates. Null without metadata or a full reference.
        /// </summary>
        public static PhotoPosition Create(PhotoMetadata metadata, GeoData origin)
        {
            if (metadata == null || origin == null || !origin.IsFull)
                return null;

            var originLatitude = origin.Latitude.Value * Math.PI / 180;
            var north = (metadata.Latitude - origin.Latitude.Value) * Math.PI / 180 * EARTH_RADIUS;
            var east = (metadata.Longitude - origin.Longitude.Value) * Math.PI / 180 * EARTH_RADIUS * Math.Cos(originLatitude);
            var up = metadata.Altitude - origin.Altitude.Value;

            // The model's north: (0, 1) unless the model gives it.
            var northX = origin.TrueNorthX ?? 0;
            var northY = origin.TrueNorthY ?? 1;
            var length = Math.Sqrt(northX * northX + northY * northY);
            if (length < double.Epsilon)
            {
                northX = 0;
                northY = 1;
                length = 1;
            }
            northX /= length;
            northY /= length;

            return new PhotoPosition
            {
                X = (origin.OriginOffsetX ?? 0) + east * northY + north * northX,
                Y = (origin.OriginOffsetY ?? 0) - east * northX + north * northY,
                Z = (origin.OriginOffsetZ ?? 0) + up,
                Yaw = Math.Atan2(northX, northY) + metadata.Yaw * Math.PI / 180,
                Pitch = metadata.Pitch * Math.PI / 180
            };
        }
    }
}
