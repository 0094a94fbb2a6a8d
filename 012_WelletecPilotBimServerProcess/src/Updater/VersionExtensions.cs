/*
 * Compares two versions either fully, through Version.CompareTo, or by major, minor and build
 * only, returning 1, -1 or 0.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    static class VersionExtensions
    {
        public static int CompareTo(this Version value, Version otherValue, bool withRevision)
        {
            if (withRevision)
            {
                return value.CompareTo(otherValue);
            }

            // A null other version counts as older, as it does in Version.CompareTo.
            if (otherValue == null)
            {
                return 1;
            }

            if (value.Major != otherValue.Major)
            {
                return value.Major > otherValue.Major ? 1 : -1;
            }

            if (value.Minor != otherValue.Minor)
            {
                return value.Minor > otherValue.Minor ? 1 : -1;
            }

            // Build is -1 for a two-part version, so 2.1 compares lower than 2.1.0.
            if (value.Build != otherValue.Build)
            {
                return value.Build > otherValue.Build ? 1 : -1;
            }

            return 0;
        }
    }
}
