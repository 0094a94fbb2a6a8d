using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class RenderException : Exception
    {
        public RenderException(string errorMessage) : base(errorMessage)
        {
        }

        public RenderException(string errorMessage, Exception innerException) : base(errorMessage, innerException)
        {
        }

        /// <summary>
        /// Exposes HResult, which subclasses or throwers may set; unless set it keeps the default
        /// from Exception.
        /// </summary>
        public int ErrorCode => HResult;
    }
}
