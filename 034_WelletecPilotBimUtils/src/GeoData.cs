namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Geographic reference of a model (site position, map offset, true north); stored as JSON in
    /// the model part attribute geoData. A value not found in the model stays null.
    /// </summary>
    public class GeoData
    {
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? OriginOffsetX { get; set; }

        public double? OriginOffsetY { get; set; }

        public double? OriginOffsetZ { get; set; }

        public double? TrueNorthX { get; set; }

        public double? TrueNorthY { get; set; }

        /// <summary>
        /// True when the position on the globe is known.
        /// </summary>
        public bool IsFull => Latitude.HasValue && Longitude.HasValue && Altitude.HasValue;

        public void SetLatitude(double value) => Latitude = value;

        public void SetLongitude(double value) => Longitude = value;

        public void SetAltitude(double value) => Altitude = value;

        public void SetOriginOffsetX(double value) => OriginOffsetX = value;

        public void SetOriginOffsetY(double value) => OriginOffsetY = value;

        public void SetOriginOffsetZ(double value) => OriginOffsetZ = value;

        public void SetTrueNorthX(double value) => TrueNorthX = value;

        public void SetTrueNorthY(double value) => TrueNorthY = value;

        public override string ToString()
        {
            return $"lat {Latitude}, lon {Longitude}, alt {Altitude}, offset ({OriginOffsetX}, {OriginOffsetY}, {OriginOffsetZ}), north ({TrueNorthX}, {TrueNorthY})";
        }
    }
}
