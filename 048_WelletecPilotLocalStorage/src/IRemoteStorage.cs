/*
 * Internal request interface toward the server. Every method returns void, so results come back
 * through listeners, such as the IRemoteLicenseListener passed to license calls. It covers
 * metadata, objects, history, changesets, people, organisation units, searches, licenses,
 * settings, server commands, custom notifications and external tasks.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface IRemoteStorage
    {
        void LoadMetadata(long localVersion);
        void LoadObjects(IEnumerable<Guid> ids);
        void LoadHistoryItems(IEnumerable<Guid> ids);
        /// <summary>
        /// Asks for a changeset range given the first and last long ids.
        /// </summary>
        void LoadChangesets(long first, long last);
        void SaveChanges(INChangesetData changesetData);
        void LoadPeople();
        /// <summary>
        /// The long overload takes a last known change id, the same type that
        /// IRemoteStorageListener.NotifyPersonChanged reports; LoadOrganisationUnits below pairs
        /// the same way.
        /// </summary>
        void LoadPeople(long lastKnownChange);
        void LoadOrganisationUnits();
        void LoadOrganisationUnits(long lastKnownChange);
        void AddSearch(DSearchDefinition searchDefinition);
        void RemoveSearch(Guid searchDefinitionId);
        void LoadLicenseInformation();
        void LoadLicenseInformation(int productId, IRemoteLicenseListener listener);
        void ConsumeLicense(int productId, IRemoteLicenseListener listener);
        void ReleaseLicense(int productId);
        /// <summary>
        /// The Guid request id has the same type as the one IRemoteStorageListener.UpdateSettings
        /// receives with its result.
        /// </summary>
        void LoadCommonSettings(Guid requestId);
        void LoadPersonalSettings(Guid requestId);
        void ChangeSettings(INSettingsChange change);
        void UpdatePerson(DPersonUpdateInfo updateInfo);
        void UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo);
        /// <summary>
        /// The request id matches the one returned by UpdateCommandResult or UpdateCommandError on
        /// the listener.
        /// </summary>
        void InvokeServerCommand(string commandName, Guid requestId, byte[] data);
        void SendCustomNotification(string name, byte[] data);
        void SubscribeCustomNotifications(string name);
        void UnsubscribeCustomNotifications(string name);


        void CreateExternalTask(INExternalTask task);
        void CancelTask(Guid id);
    }
}
