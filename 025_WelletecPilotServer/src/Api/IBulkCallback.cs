/*
 * Declares the callbacks a server-side consumer implements to receive changes for a named
 * database; the changeset overloads are chosen by the compile-time type of the argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api
{
    public interface IBulkCallback
    {
        void NotifyChangeset(string database, DChangeset changeset);
        void NotifyChangeset(string database, PersonChangeset changeset);
        void NotifyChangeset(string database, OrganisationUnitChangeset changeset);
        void NotifyChangeset(string database, DMetadataChangeset changeset);
        void NotifyChangeset(string database, DSearchResult changeset);
        void NotifyAccessChangeset(string database, Guid objectId);
        /// <summary>
        /// The predicate is passed along with the payload, so the implementation decides which
        /// token strings it is applied to.
        /// </summary>
        void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data);
        /// <summary>
        /// Carries a list of logins and a session id alongside the settings change itself.
        /// </summary>
        void NotifySettingsChangeset(string database, List<string> logins, Guid sessionId, DSettingsChange settingsChange);
        void UnregisterCallback(string database);
        /// <summary>
        /// Takes a login as well as a database name, unlike UnregisterCallback, which takes only
        /// the database.
        /// </summary>
        void UnregisterCallbackLogin(string databaseName, string login);
    }
}
