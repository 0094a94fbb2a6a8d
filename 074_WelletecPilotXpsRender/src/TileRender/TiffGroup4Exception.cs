#pragma warning disable 1591
using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Raised for errors with TIFF Group 4 images; catching RenderException catches this too.
    /// </summary>
    public class TiffGroup4Exception : RenderException
    {
        public TiffGroup4Exception(string errorMessage)
            : base(errorMessage)
        {
        }

        /// <summary>
        /// Keeps the underlying error as InnerException for diagnosis.
        /// </summary>
        public TiffGroup4Exception(string errorMessage, Exception innerException)
            : base(errorMessage, innerException)
        {
        }
    }
}
