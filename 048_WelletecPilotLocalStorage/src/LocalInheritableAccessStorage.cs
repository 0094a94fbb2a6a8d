/*
 * Keeps a local inheritable-access store in step with object updates from a data provider. The
 * class listens to the provider. For each updated object it checks for changes in three places:
 * inherited access (via a base-class call), the parent id and secret info. If any of these
 * changed, it tells the wrapped listener and asks the provider to reload forbidden objects. Its
 * other listener callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage
{
    
    class LocalInheritableAccessStorage : ContextAwareInheritableAccessStorage, IDataProviderListener
    {
        /// <summary>
        /// Each storage instance has its own handler, which reports whether an object's secret info
        /// changed.
        /// </summary>
        readonly TopSecretPropertyChangeHandler topSecrets = new TopSecretPropertyChangeHandler();
        readonly ParentPropertyChangeHandler parentsUpdater = new ParentPropertyChangeHandler();

        readonly IDataProvider _provider;
        readonly IDataProviderListener _listener;

        /// <summary>
        /// The base class gets a new, empty data storage. The provider and listener are kept only
        /// to report changes found in UpdateObjects.
        /// </summary>
        public LocalInheritableAccessStorage(IDataProvider provider, IDataProviderListener listener) : base(new InheritableAccessDataStorage())
        {
            _provider = provider;
            _listener = listener;
        }

        void IDataProviderListener.UpdateObjects(IEnumerable<INObject> updated)
        {
            foreach (var nObject in updated)
            {
                // The three checks are separate statements, so all of them run for every object,
                // even when an earlier one already found a change.
                var inheritableAccessUpdated = CalcInheritableAccessUpdated(nObject, out var needResetGrants);
                var parentUpdated = parentsUpdater.IsCalcParentIdUpdated(nObject, out var needResetAccess);
                var secretInfoUpdated = topSecrets.IsCalcSecretInfoUpdated(nObject);

                // A change is reported only if at least one check returned true and the parent
                // handler did not set needResetAccess. For example, a changed parent with
                // needResetAccess false leads to a notify and a reload, while the same change with
                // needResetAccess true leads to neither.
                if ((inheritableAccessUpdated || parentUpdated || secretInfoUpdated) && !needResetAccess)
                {
                    _listener.NotifyInheritableAccessChanged(nObject.Id);
                    // The reload runs once per changed object, after the listener has been told. A
                    // batch with several changed objects therefore reloads several times.
                    _provider.ReloadForbiddenObjects();
                }
            }
        }

        #region Empty implementation

        /// <summary>
        /// These callbacks are accepted and ignored, so those provider events leave this storage
        /// unchanged.
        /// </summary>
        void IDataProviderListener.UpdateMetadata(INMetadata metadata) { }
        void IDataProviderListener.UpdateNonExistentObjects(IEnumerable<Guid> ids) { }
        void IDataProviderListener.NotInCache(IEnumerable<Guid> ids) { }
        void IDataProviderListener.UpdatePeople(IEnumerable<INPerson> people) { }
        void IDataProviderListener.UpdatePerson(INPerson person) { }
        void IDataProviderListener.UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits) { }
        void IDataProviderListener.UpdateLocalSearchResult(INSearchResult searchResult) { }
        void IDataProviderListener.UpdateRemoteSearchResult(INSearchResult searchResult) { }
        void IDataProviderListener.UpdateGeometrySearchResult(INGeometrySearchResult searchResult) { }
        void IDataProviderListener.LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes) { }
        void IDataProviderListener.RemoteChangeCompleted(Guid identity) { }
        void IDataProviderListener.LocalChangeError(Guid identity, Exception exception) { }
        void IDataProviderListener.RemoteChangeError(Guid identity, Exception exception) { }
        void IDataProviderListener.UploadProgress(long completed, long total) { }
        void IDataProviderListener.UpdateDatabaseInfo(Guid databaseId) { }
        void IDataProviderListener.UpdateNotifications(IEnumerable<INNotification> notifications) { }
        void IDataProviderListener.NotifyOfRestoredObject(INObject nObject, INType type, string outputPath) { }
        void IDataProviderListener.NotifySyncStateChanged(IEnumerable<Guid> ids) { }
        void IDataProviderListener.UpdateLocalSettings(Guid requestId, INSettings settings) { }
        void IDataProviderListener.UpdateRemoteSettings(Guid requestId, INSettings settings) { }
        void IDataProviderListener.SettingsChangeCompleted(Guid identity) { }
        void IDataProviderListener.UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> correspondenceIds) { }
        void IDataProviderListener.UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids) { }
        void IDataProviderListener.UpdateHistoryItems(IEnumerable<INHistoryItem> items) { }
        void IDataProviderListener.UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result) { }
        void IDataProviderListener.UpdateCommandError(Guid requestId, Exception exception) { }
        /// <summary>
        /// Change notices go to the wrapped listener, not to this empty method on the storage
        /// itself.
        /// </summary>
        void IDataProviderListener.NotifyInheritableAccessChanged(Guid objectId) { }
        public void NotifyCustomNotification(string name, byte[] data) { }
        #endregion

    }
}
