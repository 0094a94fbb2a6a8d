using System;

namespace Welletec.Pilot.Server.Core.gRPC
{
    /// <summary>
    /// Guids in the cache store keys and values are written in the "N" form: 32 hex digits
    /// without hyphens or braces.
    /// </summary>
    public static class GuidHelper
    {
        public static string ToNString(this Guid guid)
        {
            return guid.ToString("N");
        }

        /// <summary>
        /// Anything that is not a Guid in the "N" form gives Guid.Empty rather than an exception,
        /// so a damaged entry can be skipped by the caller.
        /// </summary>
        public static Guid ParseGuidN(string value)
        {
            return Guid.TryParseExact(value, "N", out var guid) ? guid : Guid.Empty;
        }
    }
}
