/*
 * Holds one connected client's callback together with its session details and forwards server
 * notifications to it. Most notify methods first check that the notification's database matches
 * the client's current database, ignoring case, and only then call the matching callback method.
 * After SetNullCallback, all notifications are dropped silently through the null-conditional
 * calls. Custom notifications are also filtered by a caller-supplied predicate on the client's
 * token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    class CallbackItem
    {
        private IServerCallback _callback;

        public CallbackItem(IServerCallback callback, string database,  string login, string token, Guid sessionId, IReadOnlyList<UserSession> userSessions)
        {
            Token = token;
            _callback = callback;
            Database = database;
            Login = login;
            SessionId = sessionId;
            UserSessions = userSessions;
        }

        /// <summary>
        /// Settable, unlike the other identity properties, so that changing it switches which
        /// database's notifications this client receives.
        /// </summary>
        public string Database { get; set; }
        public string Login { get; }
        public string Token { get; }
        public Guid SessionId { get; }
        public IReadOnlyList<UserSession> UserSessions { get; }

        /// <summary>
        /// Detaches the client without discarding the item; later notifications become no-ops.
        /// </summary>
        public void SetNullCallback()
        {
            _callback = null;
        }

        public IServerCallback GetCallback()
        {
            return _callback;
        }

        public void NotifyChangeset(string database, DChangeset changeset)
        {
            // Ordinal comparison ignoring case, so a notification for MAIN still reaches a client
            // on main.
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            _callback?.NotifyChangeset(changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            _callback?.NotifyOrganisationUnitChangeset(changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            _callback?.NotifyPersonChangeset(changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            _callback?.NotifyDMetadataChangeset(changeset);
        }

        public void NotifyChangeset(string database, DSearchResult changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            _callback?.NotifySearchResult(changeset);
        }

        /// <summary>
        /// Accepts object-id notifications but forwards nothing.
        /// </summary>
        public void NotifyChangeset(string database, Guid objectId)
        {
        }

        public void NotifyChangeset(string database, DSettingsChange settingsChange)
        {
            // Only the setting's key is sent to the client, not the whole change.
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) == 0)
                _callback?.NotifySettingsChangeset(settingsChange.Key);
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0) return;
            // The predicate decides per client by token; returning false skips this client even
            // when the database matches.
            if (!tokenFilter.Invoke(Token))
                return;

            _callback?.NotifyCustomNotification(name, data);
        }
    }
}
