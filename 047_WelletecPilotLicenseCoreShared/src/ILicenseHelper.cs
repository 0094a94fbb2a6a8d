/*
 * Declares the contract for tracking license use per product: ordinary consumption and release by
 * session, and reserved consumption scoped to a database and org unit, plus queries over both
 * kinds.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.LicenseCoreShared
{
    public interface ILicenseHelper
    {
        void ConsumeLicense(UserSession client);
        void ReleaseLicense(Guid sessionId, int product);
        List<UserSession> GetActiveSessions(int productId);
        void ConsumeReservedLicense(UserSession client, Guid databaseId, int orgUnit);
        void ReleaseReservedLicense(Guid sessionId, int productId);
        IReadOnlyCollection<UserSession> GetReservedSessions(int productId, Guid databaseId, int orgUnit);
        List<UserSession> GetReservedSessions(int productId);
    }
}
