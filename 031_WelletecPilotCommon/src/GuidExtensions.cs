using System;

namespace Welletec.Pilot.Common
{
    public static class GuidExtensions
    {
        /// <summary>
        /// True for Guid.Empty, for example after a failed Guid.TryParse.
        /// </summary>
        public static bool IsEmpty(this Guid id)
        {
            return id == Guid.Empty;
        }
    }
}
