/*
 * A contract for the local data source. It loads metadata, objects and history by id; applies or
 * discards changesets and person and organisation unit updates; and manages searches,
 * notifications, settings, annotation correspondence history, automation events, custom
 * notifications and external tasks. Only TypesCache and GetObjectSecurity return anything, and
 * every other member returns void. Implementations are disposable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.LocalStorage
{
    public interface IDataProvider : IDisposable
    {
        ILocalTypesCache TypesCache { get; }

        void LoadMetadata();

        /// <summary>
        /// When no priority is given, it defaults to OperationPriority.Normal.
        /// </summary>
        void LoadObjects(IEnumerable<Guid> ids, OperationPriority priority = OperationPriority.Normal);

        void ReloadForbiddenObjects();

        void LoadHistoryItems(IEnumerable<Guid> ids);

        void Apply(INChangesetData changesetData);

        void Apply(DPersonUpdateInfo updateInfo);

        void Apply(DOrganisationUnitUpdateInfo updateInfo);

        void Discard(IEnumerable<INObject> change);

        void DiscardChanges(Guid identity);

        void RetryChanges(RetryChange retry);

        void AddSearch(DSearchDefinition searchDefinition);

        void RemoveSearch(Guid searchDefinitionId);

        void DeleteNotifications(IEnumerable<Guid> ids);

        void DeleteAllNotifications();

        void UpdateDatabaseInfo(DDatabaseInfo info);

        /// <summary>
        /// Both settings loads take a request id, as do LoadCleanableFileIds and
        /// InvokeServerCommand.
        /// </summary>
        void LoadPersonalSettings(Guid requestId);

        void LoadCommonSettings(Guid requestId);

        void ChangeSettings(INSettingsChange change);

        void UpdateLocalSettings(INSettings settings);

        void LoadCorrespondenceHistoryForAnnotation(Guid annotationId);

        void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId);

        void InsertOrReplaceCorrespondenceHistoryForAnnotation(DAnnotationCorrespondenceHistory history);

        /// <summary>
        /// rootId is nullable, so the call can be made without a root.
        /// </summary>
        void LoadCleanableFileIds(Guid requestId, Guid? rootId);

        // automation
        void PublishAutomationEvent(AutomationEventArgs automationEventArgs);
        void InvokeServerCommand(string commandName, Guid requestId, byte[] data);

        void SubscribeCustomNotifications(string name);
        void UnsubscribeCustomNotifications(string name);
        void SendCustomNotification(string name, byte[] data);

        // external tasks
        void CreateExternalTask(INExternalTask task);
        void CancelTask(Guid id);

        IObjectSecurity GetObjectSecurity();

        void Idle();
    }
}
