/*
 * License event context: license type, person id and session id.
 */
using System;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface ILicenseContext : IBaseEventContext
    {
        int LicenseType { get; }

        int PersonId { get; }

        Guid SessionId { get; }
    }
}
