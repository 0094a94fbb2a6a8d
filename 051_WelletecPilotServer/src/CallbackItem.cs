/*
 * Holds one connected client's callback with its database, login, token, session id and user
 * sessions. Each notification is forwarded to that callback only when the notification's database
 * matches the client's, using an ordinal, case-insensitive comparison. Once SetNullCallback has
 * run, every forwarding method does nothing, because each call goes through a null-conditional.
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
        /// <summary>
        /// Cleared by SetNullCallback when the client is unregistered, so work items already queued
        /// for this item deliver nothing.
        /// </summary>
        private IServerCallback _callback;

        public CallbackItem(IServerCallback callback, string database, string login, string token, Guid sessionId, IReadOnlyList<UserSession> userSessions)
        {
            Token = token;
            _callback = callback;
            Database = database;
            Login = login;
            SessionId = sessionId;
            UserSessions = userSessions;
        }

        /// <summary>
        /// Settable, unlike the other properties, because registering the same callback again moves
        /// it to another database. Login, token and session keep their first values.
        /// </summary>
        public string Database { get; set; }

        public string Login { get; }

        public string Token { get; }

        public Guid SessionId { get; }
        
        public IReadOnlyList<UserSession> UserSessions { get; }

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
            // This database filter is shared by the overloads: for example "Main" and "MAIN"
            // match, but "Main" and "Main2" do not.
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            _callback?.NotifyChangeset(changeset);
        }
        
        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            _callback?.NotifyOrganisationUnitChangeset(changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            _callback?.NotifyPersonChangeset(changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            _callback?.NotifyDMetadataChangeset(changeset);
        }

        public void NotifyChangeset(string database, DSearchResult changeset)
        {
	        if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
		        return;

	        _callback?.NotifySearchResult(changeset);
        }

        public void NotifyChangeset(string database, Guid objectId)
        {
        }

        public void NotifyChangeset(string database, DSettingsChange settingsChange)
        {
            // Only the setting key reaches the client, not the rest of the change object.
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) == 0)
                _callback?.NotifySettingsChangeset(settingsChange.Key);
        }

        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            if (string.Compare(Database, database, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            // The caller-supplied predicate decides per client token; a false result skips only
            // this client.
            if (!tokenFilter(Token))
                return;

            _callback?.NotifyCustomNotification(name, data);
        }
    }
}
