/*
 * Sends notifications to clients of a named database: changesets for objects, persons,
 * organisation units and metadata, custom named notifications whose byte payload goes to tokens
 * the predicate accepts, settings changes for listed logins, and a matched rule's changeset data.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Core
{
    public interface INotificationService
    {
        void NotifyChangeset(string database, DChangeset changeset);
        void NotifyChangeset(string database, PersonChangeset changeset);
        void NotifyChangeset(string database, OrganisationUnitChangeset changeset);
        void NotifyChangeset(string database, DMetadataChangeset changeset);
        void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data);
        void NotifySettingsChangeset(string database, List<string> logins, DSettingsChange settingsChange);
        void NotifyRuleMatched(string database, Guid ruleId, DChangesetData data);
    }
}
