/*
 * Holds the one licence id that verification treats as revoked.
 */
using System;

namespace Welletec.Pilot.JsonConverter;

internal static class LicenseConstants
{
    public static Guid RevokedLicenseId = Guid.Parse("861906ea-9e67-42b0-8bb9-a5d3cbeb808b");
}
