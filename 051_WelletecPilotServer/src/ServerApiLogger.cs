/*
 * Wraps another IServerAsyncApi implementation so that every call is forwarded unchanged while
 * failures are logged and normalised. Each public member hands a lambda that calls the wrapped
 * server to one of two private wrappers. SafeCallReturnAsync is used for calls that return a
 * value, and SafeCallAsync for calls that return a bare Task. Both wrappers await the call inside
 * a try block. They log certain exception types and rethrow them, and turn database and unexpected
 * exceptions into PilotServerException carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server
{
    internal class ServerApiLogger : IServerAsyncApi
    {
        /// <summary>
        /// The wrapped implementation that does the real work; every member of this class delegates
        /// to it.
        /// </summary>
        private readonly IServerAsyncApi _server;
        /// <summary>
        /// Receives the error entries written by both wrappers.
        /// </summary>
        private readonly ILog _logger;

        public ServerApiLogger(IServerAsyncApi server, ILog logger)
        {
            _server = server;
            _logger = logger;
        }

        public Task<DDatabaseInfo> OpenDatabaseAsync() => SafeCallReturnAsync(async () => await _server.OpenDatabaseAsync());
        /// <summary>
        /// Passes the task straight through instead of awaiting it in an async lambda; the wrapper
        /// still awaits it, so faults are handled the same way.
        /// </summary>
        public Task<DDatabaseInfo> GetDatabaseAsync(string database) => SafeCallReturnAsync(() => _server.GetDatabaseAsync(database));
        public Task<DDatabaseInfo> GetDatabaseInfoAsync() => SafeCallReturnAsync(async () => await _server.GetDatabaseInfoAsync());
        public Task<DMetadata> GetMetadataAsync(long localVersion) => SafeCallReturnAsync(async () => await _server.GetMetadataAsync(localVersion));

        /// <summary>
        /// A null key is the default and is forwarded to the wrapped server unchanged.
        /// </summary>
        public Task<DSettings> GetPersonalSettingsAsync(string key = null) => SafeCallReturnAsync(async () => await _server.GetPersonalSettingsAsync(key));
        public Task<DSettings> GetCommonSettingsAsync() => SafeCallReturnAsync(async () => await _server.GetCommonSettingsAsync());
        public Task ChangeSettingsAsync(DSettingsChange change) => SafeCallAsync(async () => await _server.ChangeSettingsAsync(change));

        public Task<List<DObject>> GetObjectsAsync(Guid[] ids) => SafeCallReturnAsync(async () => await _server.GetObjectsAsync(ids));
        public Task<List<ValueTuple<DObject, AccessLevel, List<int>>>> GetObjectsWithRightsAsync(Guid[] ids) => SafeCallReturnAsync(async () => await _server.GetObjectsWithRightsAsync(ids));
        public Task<List<DChangeset>> GetChangesetsAsync(long first, long last) => SafeCallReturnAsync(async () => await _server.GetChangesetsAsync(first, last));
        /// <summary>
        /// Explicit interface implementation, so ChangeAsync can only be called through an
        /// IServerAsyncApi reference, not on a ServerApiLogger variable.
        /// </summary>
        Task<DChangeset> IServerAsyncApi.ChangeAsync(DChangesetData changesetData) => SafeCallReturnAsync(async () => await _server.ChangeAsync(changesetData));
        /// <summary>
        /// Forwards through SafeCallAsync, so callers get no changeset back, unlike ChangeAsync
        /// above.
        /// </summary>
        public Task ChangeAsyncAsync(DChangesetData changesetData) => SafeCallAsync(async () => await _server.ChangeAsyncAsync(changesetData));

        public Task<List<DPerson>> LoadPeopleAsync() => SafeCallReturnAsync(async () => await _server.LoadPeopleAsync());
        public Task<List<DPerson>> LoadPeopleAsync(long lastKnownChange) => SafeCallReturnAsync(async () => await _server.LoadPeopleAsync(lastKnownChange));
        public Task<List<DPerson>> LoadPeopleByIdsAsync(int[] ids) => SafeCallReturnAsync(async () => await _server.LoadPeopleByIdsAsync(ids));
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync() => SafeCallReturnAsync(async () => await _server.LoadOrganisationUnitsAsync());
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(long lastKnownChange) => SafeCallReturnAsync(async () => await _server.LoadOrganisationUnitsAsync(lastKnownChange));
        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsByIdsAsync(int[] ids) => SafeCallReturnAsync(async () => await _server.LoadOrganisationUnitsByIdsAsync(ids));

        public Task AddSearchAsync(DSearchDefinition searchDefinition) => SafeCallAsync(async () => await _server.AddSearchAsync(searchDefinition));
        public Task RemoveSearchAsync(Guid searchDefinitionId) => SafeCallAsync(async () => await _server.RemoveSearchAsync(searchDefinitionId));

        public Task UpdatePersonAsync(DPersonUpdateInfo updateInfo) => SafeCallAsync(async () => await _server.UpdatePersonAsync(updateInfo));
        public Task UpdateOrganisationUnitAsync(DOrganisationUnitUpdateInfo updateInfo) => SafeCallAsync(async () => await _server.UpdateOrganisationUnitAsync(updateInfo));
        public Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids) => SafeCallReturnAsync(async () => await _server.GetHistoryItemsAsync(ids));

        public Task InvokeCommandAsync(string commandName, Guid requestId, byte[] data) => SafeCallAsync(async () => await _server.InvokeCommandAsync(commandName, requestId, data));

        public Task SubscribeCustomNotificationAsync(string name) => SafeCallAsync(async () => await _server.SubscribeCustomNotificationAsync(name));
        public Task UnsubscribeCustomNotificationAsync(string name) => SafeCallAsync(async () => await _server.UnsubscribeCustomNotificationAsync(name));
        public Task SendCustomNotificationAsync(string name, byte[] data) => SafeCallAsync(async () => await _server.SendCustomNotificationAsync(name, data));

        public Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId) => SafeCallReturnAsync(async () => await _server.LoadAccessRecordsAsync(objectId));
        public Task<List<IEnumerable<AccessRecord>>> LoadAccessRecordsBatchAsync(Guid[] objectIds) => SafeCallReturnAsync(async () => await _server.LoadAccessRecordsBatchAsync(objectIds));

        /// <summary>
        /// The default AccessFlags.None is forwarded as-is, as in CalcAccessByUnitAsync below.
        /// </summary>
        public Task<AccessLevel> CalcAccessByPersonAsync(Guid objectId, int personId, AccessFlags flags = AccessFlags.None) => SafeCallReturnAsync(async () => await _server.CalcAccessByPersonAsync(objectId, personId, flags));

        public Task<AccessLevel> CalcAccessByUnitAsync(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None) => SafeCallReturnAsync(async () => await _server.CalcAccessByUnitAsync(objectId, unitId, flags));

        public Task<List<int>> GetSubscribersAsync(Guid objId) => SafeCallReturnAsync(async () => await _server.GetSubscribersAsync(objId));

        /// <summary>
        /// The delegate is invoked inside the try, so an exception thrown synchronously before a
        /// task exists is also caught. Catch clauses are tested top to bottom and the first match
        /// wins. The earlier clauses keep the original exception type, while the final Exception
        /// clause converts anything left over.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (UnauthorizedAccessException ex)
            {
                // The log entry starts with the name of the method at stack frame 1, followed by
                // the exception text.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + ex?.ToString());
                throw ex;
            }
            catch (PilotServerOfflineException ex)
            {
                // Rethrown without a log entry, unlike the other PilotServerException handling
                // below.
                throw ex;
            }
            catch (PilotServerException ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + ex?.ToString());
                throw ex;
            }
            catch (LicenseException ex)
            {
                // License failures pass through unlogged and keep their own type.
                throw ex;
            }
            catch (NpgsqlException ex)
            {
                // The exception object goes to the logger as a separate argument, so its details
                // are kept in the log. The caller receives a PilotServerException with only the
                // message text.
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                throw new PilotServerException(ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                // Any other exception type also reaches callers as PilotServerException. Callers
                // therefore see only the types rethrown above or PilotServerException.
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors SafeCallReturnAsync for calls without a result. It has no separate clauses for
        /// PilotServerOfflineException or LicenseException, so those are handled by whichever
        /// remaining clause matches first.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action.Invoke();
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + ex?.ToString());
                throw ex;
            }
            catch (PilotServerException ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name + " " + ex?.ToString());
                throw ex;
            }
            catch (NpgsqlException ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                // The database exception is logged and replaced by a PilotServerException, in the
                // same way as the value-returning wrapper does.
                throw new PilotServerException(ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(new StackTrace().GetFrame(1).GetMethod().Name, ex);
                throw new PilotServerException(ex.Message);
            }
        }

    }
}
