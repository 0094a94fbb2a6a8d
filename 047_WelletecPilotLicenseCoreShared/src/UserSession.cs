/*
 * Describes one client session: session id, license type, database, host, IP, user, position,
 * client identity, license id and display name. Equality rests on SessionId and LicenseType.
 * GetHashCode uses SessionId alone, which still puts equal sessions in the same bucket. After
 * construction, only LicenseId can change, through SetLicenseId.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared
{
    public class UserSession
    {
        /// <summary>
        /// Chains to the full constructor with an empty client identity id and Guid.Empty as the
        /// license id. The display name defaults to null.
        /// </summary>
        public UserSession(Guid sessionId, int licenseType, Guid databaseId, string hostName, string ip, string userName, 
            string position, string personDisplayName = null) : this(sessionId, licenseType, databaseId, hostName, ip, userName, position, string.Empty, Guid.Empty, 
                personDisplayName)
        {
        }
        public UserSession(Guid sessionId, int licenseType, Guid databaseId, string hostName, string ip, string userName, 
            string position, string clientIdentityId, Guid licenseId, string personDisplayName)
        {
            SessionId = sessionId;
            LicenseType = licenseType;
            DatabaseId = databaseId;
            HostName = hostName;
            Ip = ip;
            UserName = userName;
            // A null position becomes an empty string, while the other strings are stored as
            // given, including null.
            Position = position ?? string.Empty;          
            ClientIdentityId = clientIdentityId;
            LicenseId = licenseId;
            PersonDisplayName = personDisplayName;
        }

        public Guid SessionId { get; }

        public Guid DatabaseId { get; private set; }

        public string UserName { get; private set; }

        public string HostName { get; private set; }

        public string Ip { get; private set; }

        public string Position { get; private set; }

        public string ClientIdentityId { get; private set; }

        public int LicenseType { get; }

        public Guid LicenseId { get; private set; }

        public string PersonDisplayName { get; private set; }

        /// <summary>
        /// LicenseId is not part of Equals or GetHashCode, so changing it leaves a session still
        /// findable in a HashSet.
        /// </summary>
        public void SetLicenseId (Guid licenseId)
        {
            LicenseId = licenseId;
        }

        protected bool Equals(UserSession other)
        {
            return SessionId.Equals(other.SessionId) && LicenseType.Equals(other.LicenseType);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((UserSession) obj);
        }

        public override int GetHashCode()
        {
            return SessionId.GetHashCode();
        }
    }
}
