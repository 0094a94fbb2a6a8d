using System;

namespace Welletec.Pilot.Server.Core.gRPC.Licenses
{
    /// <summary>
    /// Rules for a group of sessions that share one main license lease (same login, database and
    /// license type): how its key parts are written and which identity a session takes in it.
    /// </summary>
    public static class MainLicenseGroupPolicy
    {
        /// <summary>
        /// Taken by every session of a client that cannot hold several sessions, or that gave no
        /// self-identity: such sessions replace each other in the group.
        /// </summary>
        private const string SINGLE_SESSION_IDENTITY_KEY = "single";

        private const string IDENTITY_KEY_PREFIX = "id:";

        /// <summary>
        /// A client that supports several sessions is counted once per self-identity: a new
        /// session with the same identity replaces the previous one, a new identity takes a new
        /// place in the group. The prefix keeps an identity from ever equalling the single-session
        /// key.
        /// </summary>
        public static string CreateIdentityKey(string selfIdentity, bool supportsMultipleSessions)
        {
            if (!supportsMultipleSessions || string.IsNullOrWhiteSpace(selfIdentity))
                return SINGLE_SESSION_IDENTITY_KEY;

            return IDENTITY_KEY_PREFIX + selfIdentity.Trim();
        }

        /// <summary>
        /// Surrounding white space is dropped and null becomes empty, so the same login or
        /// database name always gives the same key part; the case is kept ("Main" stays "Main").
        /// </summary>
        public static string NormalizeKeyPart(string value)
        {
            return value == null ? string.Empty : value.Trim();
        }
    }
}
