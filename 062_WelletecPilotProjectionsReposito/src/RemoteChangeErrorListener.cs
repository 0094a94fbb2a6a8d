/*
 * Data-provider listener whose only effect is to rethrow a remote change failure's exception on
 * the context dispatcher, so the error surfaces on that thread instead of inside the provider's
 * callback. Every other callback, including local change errors and command errors, has an empty
 * body and discards its arguments.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class RemoteChangeErrorListener : IDataProviderListener
    {
        /// <summary>
        /// Used only by RemoteChangeError, as the thread on which remote change exceptions are
        /// raised.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public RemoteChangeErrorListener(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void RemoteChangeError(Guid identity, Exception exception)
        {
            // BeginInvoke queues the throw and returns at once, so this method itself does not
            // throw. The exception is raised later, when the dispatcher runs the delegate, and the
            // identity is not passed along.
            _dispatcher.BeginInvoke(() => { throw exception; });
        }

        public void LocalChangeCompleted(Guid identity, IReadOnlyList<INChange> changes)
        {
            
        }

        /// <summary>
        /// Local change failures are dropped here, unlike remote ones, and nothing reaches the
        /// dispatcher.
        /// </summary>
        public void LocalChangeError(Guid identity, Exception exception)
        {
            
        }

        #region Äåôàóëòû, êîòîðûå íå íóæíû â äàííîì îáðàáîò÷èêå
        /// <summary>
        /// The listener keeps no state, so none of these empty callbacks affects RemoteChangeError.
        /// </summary>
        public void NotifyOfRestoredObject(INObject nObject, INType type, string outputPath)
        {
            
        }

        public void NotifySyncStateChanged(IEnumerable<Guid> ids)
        {
            
        }

        public void NotInCache(IEnumerable<Guid> ids)
        {
           
        }  

        public void RemoteChangeCompleted(Guid identity)
        {
            
        }

        public void SettingsChangeCompleted(Guid identity)
        {
            
        }

        public void UpdateCleanableFileIds(Guid requestId, IEnumerable<Guid> ids)
        {
            
        }

        public void UpdateHistoryItems(IEnumerable<INHistoryItem> items)
        {
            
        }

        public void UpdateCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            
        }

        /// <summary>
        /// Command failures are also swallowed; only RemoteChangeError rethrows.
        /// </summary>
        public void UpdateCommandError(Guid requestId, Exception exception)
        {
            
        }

        public void NotifyInheritableAccessChanged(Guid objectId)
        {
            
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            
        }

        public void UpdateDatabaseInfo(Guid databaseId)
        {
            
        }

        public void UpdateGeometrySearchResult(INGeometrySearchResult searchResult)
        {
            
        }

        public void UpdateLocalSearchResult(INSearchResult searchResult)
        {
            
        }

        public void UpdateLocalSettings(Guid requestId, INSettings settings)
        {
           
        }

        public void UpdateMetadata(INMetadata metadata)
        {
            
        }

        public void UpdateNonExistentObjects(IEnumerable<Guid> ids)
        {
            
        }

        public void UpdateNotifications(IEnumerable<INNotification> notifications)
        {
            
        }

        public void UpdateObjects(IEnumerable<INObject> updated)
        {
            
        }

        public void UpdateOrganisationUnits(IEnumerable<INOrganisationUnit> organisationUnits)
        {
           
        }

        public void UpdatePeople(IEnumerable<INPerson> people)
        {
            
        }

        public void UpdatePerson(INPerson person)
        {
            
        }

        public void UpdateReadAnnotationCorrespondence(Guid annotationId, IEnumerable<Guid> correspondenceIds)
        {
            
        }

        public void UpdateRemoteSearchResult(INSearchResult searchResult)
        {
           
        }

        public void UpdateRemoteSettings(Guid requestId, INSettings settings)
        {
            
        }

        public void UploadProgress(long completed, long total)
        {
            
        }
        #endregion
    }
}
