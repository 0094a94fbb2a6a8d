/*
 * Mutable metadata for one panorama shot: the scan it links to, its position and rotation, pixel
 * size, camera values in meters and pixels, the image file, capture time and sensor details.
 * Nothing is validated, and the arrays may be null or any length.
 */
using System;

namespace Welletec.Pilot.BimUtils.Panorama
{
    /// <summary>
    /// Метаданные панорамного снимка.
    /// </summary>
    public sealed class PanoramaAsset
    {
        public string LinkedScanId { get; set; }

        public string Name { get; set; }

        public PanoramaKind Kind { get; set; }

        /// <summary>
        /// No component count is checked here.
        /// </summary>
        public double[] Position { get; set; }

        public double[] RotationWxyz { get; set; }

        public int WidthPx { get; set; }

        public int HeightPx { get; set; }

        public double RadiusMeters { get; set; }

        public double FocalLengthMeters { get; set; }

        public double PrincipalPointXPx { get; set; }

        public double PrincipalPointYPx { get; set; }

        public double PixelWidthMeters { get; set; }

        public double PixelHeightMeters { get; set; }

        public PanoramaImage Image { get; set; }

        /// <summary>Время съёмки (UTC).</summary>
        public DateTimeOffset? AcquisitionTimeUtc { get; set; }

        public string SensorVendor { get; set; }

        public string SensorModel { get; set; }

        /// <summary>Серийный номер устройства.</summary>
        public string SensorSerialNumber { get; set; }    
    }
}
