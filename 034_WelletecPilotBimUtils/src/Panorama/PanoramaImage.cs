using System;

namespace Welletec.Pilot.BimUtils.Panorama
{
    /// <summary>
    /// Pairs a panorama image's format with the Guid of its file.
    /// </summary>
    public sealed class PanoramaImage
    {
        public PanoramaImageFormat Format { get; set; }

        public Guid FileId { get; set; }
    }
}
